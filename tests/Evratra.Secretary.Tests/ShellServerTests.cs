namespace Evratra.Secretary.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using AbstractShellPipeServer;
    using Xunit;

    // StartTests runs the program's own server on the same pipe
    [Collection("Organiser")]
    public class ShellServerTests
    {
        private class TagServer : AbstractShellServer
        {
            public readonly List<string> inSight = new List<string>();
            protected override bool IsInSight(string file) { return inSight.Contains(file); }
            protected override bool IsImportant(string file) { throw new InvalidOperationException("no organiser"); }
            protected override bool IsInteresting(string file) { return false; }
            protected override bool ShowEvratraOverlay(string file) { return false; }
            protected override bool IsInWorkOrganiser(List<string> files) { return files.Count == 1; }
            protected override bool IsInEvratraSecretary(List<string> files) { return false; }
            protected override void SetInSight(List<string> files) { inSight.AddRange(files); }
            protected override void SetImportant(List<string> files) { }
            protected override void SetInteresting(List<string> files) { }
            protected override void UnsetInSight(List<string> files) { inSight.RemoveAll(files.Contains); }
            protected override void UnsetImportant(List<string> files) { }
            protected override void UnsetInteresting(List<string> files) { }
            protected override void AddToGroups(List<string> files) { }
            protected override void ShowInWorkOrganiser(List<string> files) { }
            protected override void OpenInEvratraSecretary(List<string> files) { }
        }

        [Fact]
        public void AnswersQueriesAndCommandsOverItsPipeUntilStopped()
        {
            TagServer server = new TagServer();
            server.Start();
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", "EvratraSecretaryShell", PipeDirection.InOut))
                {
                    client.Connect(5000);
                    StreamReader reader = new StreamReader(client);
                    StreamWriter writer = new StreamWriter(client) { NewLine = "\n", AutoFlush = true };
                    Func<string, string> ask = request => { writer.Write(request + "\n\n"); return reader.ReadLine(); };

                    Assert.Equal("0", ask("IsInSight\nC:\\a b\\x.doc"));
                    Assert.Equal("1", ask("SetInSight\nC:\\a b\\x.doc\nC:\\y"));
                    Assert.Equal("1", ask("IsInSight\nC:\\a b\\x.doc"));
                    Assert.Equal("0", ask("IsInWorkOrganiser\nC:\\a b\\x.doc\nC:\\y"));
                    Assert.Equal("1", ask("UnsetInSight\nC:\\y"));
                    Assert.Equal("0", ask("IsInSight\nC:\\y"));
                    // a failing method, a request without its path and an unknown verb are answered false
                    Assert.Equal("0", ask("IsImportant\nC:\\y"));
                    Assert.Equal("0", ask("IsInSight"));
                    Assert.Equal("0", ask("Format\nC:\\"));
                    Assert.Equal(new[] { "C:\\a b\\x.doc" }, server.inSight);
                }
            }
            finally
            {
                server.CooperativeStop();
            }
            using (NamedPipeClientStream late = new NamedPipeClientStream(".", "EvratraSecretaryShell", PipeDirection.InOut))
            {
                Assert.Throws<TimeoutException>(() => late.Connect(300));
            }
        }
    }
}
