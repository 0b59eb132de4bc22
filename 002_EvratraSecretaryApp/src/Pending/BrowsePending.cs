// PENDING placeholder so that part 002 builds whole while issue 7 is written: the real class replaces it; delete this file then.
#pragma warning disable
using System.Collections;
using Evratra.Secretary.TreeListView.Tree;
namespace Evratra.Secretary.App
{
    class IconBrowseTip : FunctionTip { public IconBrowseTip(System.Windows.Controls.Canvas c, ResultsView l, PaneFocus f) { } public int HighlightStart { get; set; } public int HighlightEnd { get; set; } public override void RunTriggerActions() { } public override void RunCloseActions() { } }
    class BrowseResultsVM : ITreeModel { public BrowseResultsVM(System.Collections.ObjectModel.ObservableCollection<object> f) { } public IEnumerable GetChildren(object p) { return null; } public bool HasChildren(object p) { return false; } }
}
