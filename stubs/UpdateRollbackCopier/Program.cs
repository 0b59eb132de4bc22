// Stand-in for Evratra.Secretary.UpdateRollbackCopier.exe, the maker's update copier, which is absent. It does what
// the Support program's calls imply, in the install folder <root> (the folder above the one it runs from):
//   -setup           copy itself into <root>\Updating (the Support program then starts that copy with -u or -r)
//   -update <file>   keep the downloaded file as <root>\Updating\updates.zip
//   -u               back <root>\bin up into <root>\Backup, unzip the update into bin, restart Support with -s
//   -r               put the backup back into bin, restart Support with -rs
// and writes the store keys that the Support program reads (lastdateofupdate, rollbackon, allowrollback, cleanLS).
namespace Evratra.Secretary.UpdateRollbackCopier
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using Evratra.Secretary.AppStore;
    using Evratra.Secretary.BlackBox;

    public static class Program
    {
        private static readonly string Here = AppContext.BaseDirectory;
        private static readonly string Root = new DirectoryInfo(Here).Parent.FullName;
        private static readonly string Bin = Path.Combine(Root, "bin");
        private static readonly string Updating = Path.Combine(Root, "Updating");
        private static readonly string Backup = Path.Combine(Root, "Backup");
        private static readonly string UpdateZip = Path.Combine(Updating, "updates.zip");

        public static int Main(string[] args)
        {
            LLog.Initialize(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                "Evratra Corporation", "Evratra Secretary", "Log"));
            string command = string.Join(" ", args);
            try
            {
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "-setup":
                        Setup();
                        break;
                    case "-update":
                        Directory.CreateDirectory(Updating);
                        File.Copy(args[1], UpdateZip, true);
                        File.Delete(args[1]);
                        break;
                    case "-u":
                        Update();
                        break;
                    case "-r":
                        Rollback();
                        break;
                    default:
                        LLog.Error("UpdateRollbackCopier: unknown command " + command);
                        return 2;
                }
                LLog.Info("UpdateRollbackCopier " + command + " done");
                return 0;
            }
            catch (Exception ex)
            {
                LLog.ErrorException("UpdateRollbackCopier " + command + " failed", ex);
                return 1;
            }
        }

        // copies this program and the assemblies beside it that it loads
        private static void Setup()
        {
            Directory.CreateDirectory(Updating);
            if (Path.GetFullPath(Here).TrimEnd(Path.DirectorySeparatorChar) == Path.GetFullPath(Updating))
            {
                return;
            }
            Assembly self = Assembly.GetEntryAssembly();
            List<string> files = new List<string>(Directory.GetFiles(Here, self.GetName().Name + ".*"));
            Queue<Assembly> assemblies = new Queue<Assembly>();
            assemblies.Enqueue(self);
            while (assemblies.Count > 0)
            {
                foreach (AssemblyName name in assemblies.Dequeue().GetReferencedAssemblies())
                {
                    string file = Path.Combine(Here, name.Name + ".dll");
                    if (File.Exists(file) && !files.Contains(file))
                    {
                        files.Add(file);
                        assemblies.Enqueue(Assembly.LoadFrom(file));
                    }
                }
            }
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(Updating, Path.GetFileName(file)), true);
            }
        }

        private static void Update()
        {
            if (!File.Exists(UpdateZip))
            {
                throw new FileNotFoundException("No update to install", UpdateZip);
            }
            WaitForPrograms();
            ClearFolder(Backup);
            CopyFolder(Bin, Backup);
            try
            {
                ZipFile.ExtractToDirectory(UpdateZip, Bin, true);
            }
            catch (Exception)
            {
                Restore();
                throw;
            }
            File.Delete(UpdateZip);
            LSStore.Write("lastdateofupdate", DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture));
            LSStore.Write("downloadedupdateversion", "");
            LSStore.Write("allowrollback", "1");
            StartSupport("-s");
        }

        private static void Rollback()
        {
            if (!Directory.Exists(Backup) || Directory.GetFiles(Backup).Length == 0)
            {
                throw new DirectoryNotFoundException("No backup to restore: " + Backup);
            }
            WaitForPrograms();
            Restore();
            LSStore.Write("rollbackon", DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture));
            LSStore.Write("allowrollback", "");
            // the Support program empties Backup and Updating at its next start
            LSStore.Write("cleanLS", "1");
            StartSupport("-rs");
        }

        private static void Restore()
        {
            ClearFolder(Bin);
            CopyFolder(Backup, Bin);
        }

        // bin can be replaced only once the Support program and the main program have ended
        private static void WaitForPrograms()
        {
            foreach (string name in new[] { "Secretary.Support", "Evratra.Secretary.App" })
            {
                foreach (Process process in Process.GetProcessesByName(name))
                {
                    process.WaitForExit(60000);
                }
            }
        }

        private static void StartSupport(string args)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(Bin, "Secretary.Support.exe"), args) { WorkingDirectory = Bin });
        }

        private static void ClearFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
        }

        private static void CopyFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)));
            }
        }
    }
}
