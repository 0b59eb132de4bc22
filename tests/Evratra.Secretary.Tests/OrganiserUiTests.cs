#pragma warning disable CA1416 // the part assembly targets Windows; the classes tested here are plain
namespace Evratra.Secretary.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Evratra.Secretary.App;
    using Evratra.Secretary.Common;
    using Evratra.Secretary.Organise;
    using Xunit;

    /// <summary>
    /// The main program's organiser classes that run without WPF, over a store of their own.
    /// </summary>
    [Collection("Organiser")]
    public class OrganiserUiTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "orguitest-" + Guid.NewGuid().ToString("N"));
        private readonly EvratraOrganiser org = new EvratraOrganiser();

        public OrganiserUiTests()
        {
            Directory.CreateDirectory(dir);
            org.Initialize(Path.Combine(dir, "OrgDB"));
        }

        public void Dispose()
        {
            FinalOrgStates.ClearFinalStates();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ShellOverlayStaysWhileAnUntaggedItemIsStillInAUserGroup()
        {
            OrgItem g = OrgItem.CreateNew();
            g.SetData(new DataMapGroup("G", g.ID).Data);
            org.SystemRoot.AddItem(g);
            LFile inGroup = new LFile(Path.Combine(dir, "a.txt")), onlyTagged = new LFile(Path.Combine(dir, "b.txt"));
            OrgItem a = OrgItem.CreateUnique(DataMapUtils.ToData(inGroup)), b = OrgItem.CreateUnique(DataMapUtils.ToData(onlyTagged));
            g.AddItem(a);
            org.SetTag(a, OrgItem.SYS_TAG_IN_SIGHT);
            org.SetTag(b, OrgItem.SYS_TAG_IN_SIGHT);

            Assert.True(FinalOrgStates.GetFinalTagState(inGroup, OrgItem.SYS_TAG_IN_SIGHT));
            FinalOrgStates.SetFinalTagState(inGroup, OrgItem.SYS_TAG_IN_SIGHT, false);
            FinalOrgStates.SetFinalTagState(onlyTagged, OrgItem.SYS_TAG_IN_SIGHT, false);

            Assert.False(FinalOrgStates.GetFinalTagState(inGroup, OrgItem.SYS_TAG_IN_SIGHT));
            Assert.True(FinalOrgStates.GetFinalInOrgState(inGroup));
            Assert.False(FinalOrgStates.GetFinalInOrgState(onlyTagged));
            Assert.True(FinalOrgStates.ClearFinalStates());
            Assert.False(FinalOrgStates.ClearFinalStates());
        }
        [Fact]
        public void UndoAndRedoStacksNameTheChangeOnTop()
        {
            GlobalOrgAction actions = new GlobalOrgAction();
            OrgLinkAction add = new OrgLinkAction(new List<OrgLink>());
            OrgRenameGroupAction rename = new OrgRenameGroupAction(org.InView, "InView", "Tabs");

            actions.PushUndo(add);
            actions.PushUndo(new OrgUnLinkAction(new List<OrgLink>()));
            Assert.Equal("Undo Remove", actions.us.ActionText);
            actions.PopUndo();
            actions.PushUndo(rename);
            Assert.Equal("Undo Rename", actions.us.ActionText);

            Assert.Same(rename, actions.PopUndo());
            Assert.Equal("Undo Add", actions.us.ActionText);
            actions.PushRedo(rename);
            Assert.Equal("Redo Rename", actions.rs.ActionText);
            Assert.Same(add, actions.PopUndo());
            Assert.Null(actions.PopUndo());
            Assert.False(actions.us.CanDo);
            actions.ClearRedo();
            Assert.Equal("", actions.rs.ActionText);
            Assert.False(actions.rs.CanDo);
        }
    }
}
