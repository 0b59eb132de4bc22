namespace Evratra.Secretary.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Evratra.Secretary.EvratraMonitor.Service;
    using Xunit;

    /// <summary>
    /// The monitor service (EvratraWS) run under Mono with a data folder of its own, reached through the program's client.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("monitor").FullName;
        private readonly MonitorServiceAccess client = new MonitorServiceAccess();
        private Process service;

        public MonitorTests()
        {
            // Mono takes the service's ApplicationData, where it keeps its records and settings, from XDG_CONFIG_HOME
            string data = Path.Combine(dir, "config", "Evratra Corporation", "Evratra Secretary");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            File.WriteAllText(Path.Combine(data, "WatchFolders.txt"), Path.Combine(dir, "files"));
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EntryFollowsRenamesOfTheFileAndOfItsFolder()
        {
            Start(false);
            string file = NewFile("docs/a.txt");
            int id = WaitFor(() => client.CreateEntry(file), i => i != -1);
            Assert.Equal(file, client.GetEntryPath(id));

            string renamed = Path.Combine(dir, "files", "docs", "b.txt");
            File.Move(file, renamed);
            Assert.Equal(renamed, WaitFor(() => client.GetEntryPath(id), p => p == renamed));
            Assert.True(client.GetEntryStatus(id));

            Directory.Move(Path.Combine(dir, "files", "docs"), Path.Combine(dir, "files", "papers"));
            string moved = Path.Combine(dir, "files", "papers", "b.txt");
            Assert.Equal(moved, WaitFor(() => client.GetEntryPath(id), p => p == moved));

            Assert.Equal("", client.GetEntryPath(id + 1));
            Assert.False(client.GetEntryStatus(id + 1));
        }

        [Fact]
        public void IdsAreNotReusedAfterARestart()
        {
            Start(true);
            string file = NewFile("a.txt");
            int first = WaitFor(() => client.CreateEntry(file), i => i != -1);
            Stop();
            Start(true);
            int second = WaitFor(() => client.CreateEntry(NewFile("b.txt")), i => i != -1);
            Assert.True(second > first, second + " after " + first);
            Assert.Equal(file, client.GetEntryPath(first));
        }

        [Fact]
        public void WithoutTheServiceNothingIsTracked()
        {
            Assert.Equal(-1, client.CreateEntry(NewFile("a.txt")));
            Assert.Equal("", client.GetEntryPath(1));
            Assert.False(client.GetEntryStatus(1));
        }

        /// <summary>
        /// In debug mode as a person starts it by hand, otherwise as a service under mono-service.
        /// </summary>
        private void Start(bool debug)
        {
            string exe = typeof(MonitorTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "MonitorServiceExe").Value;
            ProcessStartInfo start = debug
                ? new ProcessStartInfo("mono", new[] { exe, ServiceHelper.DebugSwitch })
                : new ProcessStartInfo("mono-service", new[] { "--no-daemon", "-l:" + Path.Combine(dir, "lock"), exe });
            start.Environment["XDG_CONFIG_HOME"] = Path.Combine(dir, "config");
            start.Environment["MONO_IOMAP"] = "all";
            start.WorkingDirectory = dir;
            service = Process.Start(start);
        }

        private void Stop()
        {
            if (service != null)
            {
                service.Kill(true);
                service.WaitForExit();
                service.Dispose();
                service = null;
            }
        }

        private string NewFile(string name)
        {
            string path = Path.Combine(dir, "files", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            T value = get();
            while (!done(value) && DateTime.Now < end)
            {
                Thread.Sleep(200);
                value = get();
            }
            return value;
        }
    }
}
