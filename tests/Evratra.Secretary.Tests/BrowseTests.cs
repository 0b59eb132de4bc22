#pragma warning disable CA1416 // the part assembly targets Windows; the classes tested here are plain
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Evratra.Secretary.App;
using Evratra.Secretary.Common;
using Xunit;

namespace Evratra.Secretary.Tests
{
    // Browse, InView and the context menus. FSPasteTask's queued part, BrowseRenamedAction,
    // FolderVM (watchers) and ViewManager name WPF or Windows Forms types in their bodies or bases,
    // so they cannot run here: the paste's listing, Undo Copy's delete, the undo labels and the
    // details rules they rest on are tested instead.
    public class BrowseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "browse-" + Guid.NewGuid().ToString("N"));

        public BrowseTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "B", "C"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "B", "b.txt"), "b");
            File.WriteAllText(Path.Combine(dir, "B", "C", "c.txt"), "c");
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void PasteListsTheFolderOnceWithItsSubfoldersAndEachFileOwnFilesFirst()
        {
            string b = Path.Combine(dir, "B");
            List<string> folders = new List<string>();
            DataShellUtils.GetAllFolders(folders, b);
            Assert.Equal(new[] { b, Path.Combine(b, "C") }, folders);

            List<string> files = new List<string>();
            DataShellUtils.GetAllFiles(files, b);
            Assert.Equal(new[] { Path.Combine(b, "b.txt"), Path.Combine(b, "C", "c.txt") }, files);

            files.Clear();
            DataShellUtils.GetAllFiles(files, Path.Combine(dir, "a.txt"));
            Assert.Equal(new[] { Path.Combine(dir, "a.txt") }, files);
        }

        [Fact]
        public void UndoCopyDeletesTheCopiesAndGoesOnPastOnesAlreadyGone()
        {
            string b = Path.Combine(dir, "B");
            FSDeleteTask cancelled = new FSDeleteTask(new[] { b });
            cancelled.CancelPending = true;
            cancelled.RunQueuedActions();
            Assert.True(Directory.Exists(b));

            new FSDeleteTask(new[] { b, Path.Combine(b, "b.txt"), Path.Combine(dir, "a.txt") }).RunQueuedActions();
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void UndoAndRedoButtonsNameTheActionOnTopOfTheirStack()
        {
            GlobalBrowseAction g = GlobalBrowseAction.Instance;
            g.ClearUndo();
            g.ClearRedo();
            Assert.False(g.us.CanDo);

            g.PushUndo(new BrowseCopyPasteAction(new[] { "x" }, new List<string>(), dir));
            g.PushUndo(new BrowseCutPasteAction(new[] { "x" }, new List<string>(), dir, dir));
            Assert.Equal("Undo Move", g.us.ActionText);
            g.PushRedo(g.PopUndo());
            Assert.Equal("Undo Copy", g.us.ActionText);
            Assert.Equal("Redo Move", g.rs.ActionText);
            Assert.True(g.rs.CanDo);

            g.ClearUndo();
            g.ClearRedo();
            Assert.Equal("Undo", g.us.ActionText);
            Assert.False(g.rs.CanDo);
        }

        [Fact]
        public void AnUnreadableShortcutIsNeitherAFileNorAFolderShortcut()
        {
            string lnk = Path.Combine(dir, "broken.lnk");
            File.WriteAllText(lnk, "not a shortcut");
            LFile f = new LFile(lnk);
            Assert.True(DataShellUtils.IsShortcut(f));
            Assert.False(DataShellUtils.IsFileShortcut(f));
            Assert.False(DataShellUtils.IsFolderShortcut(f));
        }

        [Fact]
        public void DetailsShowReadableSizesAndTheFindTipOnlyForSearchableKinds()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1023 bytes", StringUtils.SizeToString(1023));
                Assert.Equal("1.5 KB", StringUtils.SizeToString(1536));
                Assert.Equal("20.25 MB", StringUtils.SizeToString((long)(20.25 * 1024 * 1024)));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Func<string, bool> findable = s => FileTypeTester.IsHtmlFile(s) || FileTypeTester.IsOfficeFile(s)
                || FileTypeTester.IsRichTextFile(s) || FileTypeTester.IsTextFile(s);
            Assert.True(findable(@"C:\Docs\Report.DOCX"));
            Assert.True(findable(@"C:\Docs\demo.html"));
            Assert.True(findable(@"C:\Docs\notes.txt"));
            Assert.True(FileTypeTester.IsOfficeFile(@"C:\Docs\letter.rtf") && FileTypeTester.IsRichTextFile(@"C:\Docs\letter.rtf"));
            Assert.False(findable(@"C:\Docs\photo.png"));
            Assert.False(findable(@"C:\Docs.txt\noextension"));
        }
    }
}
