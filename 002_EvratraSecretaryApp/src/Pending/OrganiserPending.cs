// PENDING placeholder so that part 002 builds whole while issue 5 is written: the real class replaces it; delete this file then.
#pragma warning disable
using System.Collections;
using System.Collections.Generic;
using Evratra.Secretary.TreeListView.Tree;
namespace Evratra.Secretary.App
{
    public class OrganiserPane : ShellOrganiserPane { internal void SaveState() { } }
    class OrgHistory { public OrgHistory(OrgGroupVM g) { Group = g; } public OrgGroupVM Group; public List<int> Selected = new List<int>(); }
    class OrgTreeVM { public OrgGroupVM Root; public IEnumerable Groups; public void SelectGroup(int id) { } }
    class FCCOrgSetTagTask : Task { public FCCOrgSetTagTask(params object[] a) { } public override void RunImmediateActions() { } public override void RunQueuedActions() { } public override void RunCancelActions() { } public override void RunProgressQueueClearedActions() { } }
    class FCCOrgRemoveItemsTask : Task { public FCCOrgRemoveItemsTask(params object[] a) { } public override void RunImmediateActions() { } public override void RunQueuedActions() { } public override void RunCancelActions() { } public override void RunProgressQueueClearedActions() { } }
    class FCCOrgAddToGroupTask : Task { public FCCOrgAddToGroupTask(params object[] a) { } public override void RunImmediateActions() { } public override void RunQueuedActions() { } public override void RunCancelActions() { } public override void RunProgressQueueClearedActions() { } }
    class ShellMenuOrgSetTagTask : Task { public ShellMenuOrgSetTagTask(params object[] a) { } public override void RunImmediateActions() { } public override void RunQueuedActions() { } public override void RunCancelActions() { } public override void RunProgressQueueClearedActions() { } }
    class OrgGroupPathVM : OrgGroupVM { public OrgGroupPathVM(int a, int b) : base(a) { } public new bool Gray { get; set; } public System.Windows.FontWeight FontWeight { get; set; } public int SpaceIndent { get; set; } }
    class OrgResultsVM : ITreeModel { public OrgResultsVM(System.Collections.ObjectModel.ObservableCollection<object> f) { } public OrgGroupVM Group { get; set; } public IEnumerable GetChildren(object p) { return null; } public bool HasChildren(object p) { return false; } }
}
