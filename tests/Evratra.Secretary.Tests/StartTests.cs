namespace Evratra.Secretary.Tests
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using Evratra.Secretary.App;
    using Evratra.Secretary.Common;
    using Evratra.Secretary.Organise;
    using ShellExtServers;
    using Xunit;

    /// <summary>
    /// The servers that the main program's start runs, answering their clients from the organiser. The start itself
    /// (App, a WPF Application), its licence and trial gates (they open windows) and AppState (it holds WPF
    /// GridLengths) do not load here. The organiser store is process-wide, and ShellServerTests uses the same pipe.
    /// </summary>
    [Collection("Organiser")]
    public class StartTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "starttest-" + Guid.NewGuid().ToString("N"));

        public StartTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static Func<string, string> Connect(NamedPipeClientStream pipe)
        {
            pipe.Connect(5000);
            StreamReader reader = new StreamReader(pipe);
            StreamWriter writer = new StreamWriter(pipe) { NewLine = "\n", AutoFlush = true };
            return request => { writer.Write(request + "\n\n"); return reader.ReadLine(); };
        }

        [Fact]
        public void ShellServerAnswersTheExtensionFromTheOrganiser()
        {
            EvratraOrganiser org = new EvratraOrganiser();
            org.Initialize(Path.Combine(dir, "OrgDB"));
            string tagged = Path.Combine(dir, "tagged.txt"), grouped = Path.Combine(dir, "grouped.txt"), loose = Path.Combine(dir, "loose.txt");
            foreach (string f in new[] { tagged, grouped, loose })
                File.WriteAllText(f, "x");
            org.SetTag(OrgItem.CreateUnique(new DataMapFile(tagged).Data), OrgItem.SYS_TAG_IN_SIGHT);
            OrgItem group = OrgItem.CreateNew();
            group.SetData(new DataMapGroup("Work", group.ID).Data);
            org.SystemRoot.AddItem(group);
            group.AddItem(OrgItem.CreateUnique(new DataMapFile(grouped).Data));
            OrgItem.CreateUnique(new DataMapFile(loose).Data);

            ShellServer.StartServer();
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "EvratraSecretaryShell", PipeDirection.InOut))
                {
                    Func<string, string> ask = Connect(pipe);
                    Assert.Equal("1", ask("IsInSight\n" + tagged));
                    Assert.Equal("0", ask("IsInSight\n" + grouped));
                    Assert.Equal("0", ask("IsImportant\n" + tagged));
                    Assert.Equal("1", ask("ShowEvratraOverlay\n" + grouped));
                    Assert.Equal("0", ask("ShowEvratraOverlay\n" + loose));
                    Assert.Equal("1", ask("IsInWorkOrganiser\n" + grouped));
                    Assert.Equal("0", ask("IsInWorkOrganiser\n" + loose));
                    Assert.Equal("0", ask("IsInWorkOrganiser\n" + grouped + "\n" + tagged));
                    Assert.Equal("1", ask("IsInEvratraSecretary\n" + grouped + "\n" + tagged));
                    Assert.Equal("0", ask("IsInEvratraSecretary\n" + grouped + "\n" + Path.GetTempPath()));
                    Assert.Equal("0", ask("IsInEvratraSecretary\n" + Path.Combine(dir, "gone.txt")));
                }
            }
            finally
            {
                ShellServer.StopServer();
            }
            // "Open in Evratra Secretary" shows an item in its first group, else in Browse
            Assert.Equal(group.ID, ShellOrgUtils.GetFirstOrgGroup(new LFile(grouped)));
            Assert.Equal(OrgItem.SYS_TAG_IN_SIGHT, ShellOrgUtils.GetFirstOrgGroup(new LFile(tagged)));
            Assert.Equal(-1, ShellOrgUtils.GetFirstOrgGroup(new LFile(loose)));
            Assert.Equal(-1, ShellOrgUtils.GetFirstOrgGroup(null));
        }

        [Fact]
        public void IEServerKeepsTheAddOnsFlagsPerPage()
        {
            IEServer.StartServer();
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "EvratraSecretaryIE", PipeDirection.InOut))
                {
                    Func<string, string> ask = Connect(pipe);
                    string page = "http://www.example.org/a";
                    Assert.Equal("0", ask("IsImportant\n" + page));
                    Assert.Equal("1", ask("SetImportant\n" + page));
                    Assert.Equal("1", ask("IsImportant\n" + page));
                    Assert.Equal("0", ask("IsImportant\n" + page + "/b"));
                    Assert.Equal("0", ask("IsInSight\n" + page));
                    Assert.Equal("1", ask("UnsetImportant\n" + page));
                    Assert.Equal("0", ask("IsImportant\n" + page));
                }
            }
            finally
            {
                IEServer.StopServer();
            }
        }
    }
}
