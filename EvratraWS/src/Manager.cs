using System;
using System.Collections.Generic;
using System.IO;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.EvratraMonitor.Service
{
    /// <summary>
    /// Follows the entries of its records: watches folders for renames, moves, deletions and creations and records
    /// each as a new track or status. The folders are the lines of WatchFolders.txt in the service's data folder;
    /// without that file, every ready fixed drive on Windows, the home folder elsewhere.
    /// </summary>
    class Manager
    {
        /// <summary>
        /// A move to another folder comes as a deletion followed by a creation with the same name.
        /// </summary>
        private static readonly TimeSpan MoveWindow = TimeSpan.FromSeconds(5);

        private readonly Records records;
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private readonly List<KeyValuePair<string, DateTime>> deleted = new List<KeyValuePair<string, DateTime>>();

        public Manager()
        {
            // the same folder as the service's log
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evratra Corporation\\Evratra Secretary\\";
            Directory.CreateDirectory(path);
            records = new Records(path + "MonitorRecords.xml");
            foreach (string root in GetWatchFolders(path + "WatchFolders.txt"))
            {
                Watch(root);
            }
        }

        public Records Records
        {
            get { return records; }
        }

        private static IEnumerable<string> GetWatchFolders(string settings)
        {
            List<string> roots = new List<string>();
            if (File.Exists(settings))
            {
                foreach (string line in File.ReadAllLines(settings))
                {
                    if (line.Trim() != "") roots.Add(line.Trim());
                }
            }
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady) roots.Add(drive.RootDirectory.FullName);
                }
            }
            else
            {
                roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }
            return roots;
        }

        private void Watch(string root)
        {
            try
            {
                FileSystemWatcher watcher = new FileSystemWatcher(Records.Normalize(root));
                watcher.IncludeSubdirectories = true;
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                watcher.Renamed += (s, e) => Handle(() => records.Moved(e.OldFullPath, e.FullPath));
                watcher.Deleted += (s, e) => Handle(() => OnDeleted(e.FullPath));
                watcher.Created += (s, e) => Handle(() => OnCreated(e.FullPath));
                watcher.EnableRaisingEvents = true;
                watchers.Add(watcher);
                LLog.Info("Watching " + root);
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Cannot watch " + root, ex);
            }
        }

        private void OnDeleted(string path)
        {
            if (records.SetStatus(path, true, Entry.Lost))
            {
                lock (deleted)
                {
                    deleted.Add(new KeyValuePair<string, DateTime>(path, DateTime.Now));
                }
            }
        }

        private void OnCreated(string path)
        {
            string from = null;
            lock (deleted)
            {
                deleted.RemoveAll(d => DateTime.Now - d.Value > MoveWindow);
                int i = deleted.FindIndex(d => string.Equals(Path.GetFileName(d.Key), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
                if (i >= 0)
                {
                    from = deleted[i].Key;
                    deleted.RemoveAt(i);
                }
            }
            if (from != null && !string.Equals(from, path, StringComparison.OrdinalIgnoreCase))
            {
                records.Moved(from, path);
            }
            else
            {
                records.SetStatus(path, false, Entry.Ok);
            }
        }

        /// <summary>
        /// Watcher events come on their own threads; a failure is logged and the watching goes on.
        /// </summary>
        private static void Handle(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }
    }
}
