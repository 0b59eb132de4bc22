using System.Collections;
using System.Collections.ObjectModel;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Tree model of the Browse list: the root holds the two visual groups (path trail and folder
    /// contents), whose items are the rows.
    /// </summary>
    class BrowseResultsVM : ITreeModel
    {
        private ObservableCollection<object> finalRes;

        public BrowseResultsVM(ObservableCollection<object> finalRes)
        {
            this.finalRes = finalRes;
        }

        public IEnumerable GetChildren(object parent)
        {
            if (parent == null) return finalRes;
            if (parent is VisualGroupVM) return ((VisualGroupVM)parent).Items;
            return new ObservableCollection<object>();
        }

        public bool HasChildren(object parent)
        {
            if (parent == null) return finalRes.Count > 0;
            return (parent is VisualGroupVM) && ((VisualGroupVM)parent).Items.Count > 0;
        }
    }
}
