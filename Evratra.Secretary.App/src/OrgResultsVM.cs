using System.Collections;
using System.Collections.ObjectModel;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Model of the organiser's results list: the visual groups of finalRes (the path trail, then
    /// the shown group's items), each listing its items one level up.
    /// </summary>
    class OrgResultsVM : ITreeModel
    {
        private ObservableCollection<object> finalRes;

        public OrgResultsVM(ObservableCollection<object> finalRes)
        {
            this.finalRes = finalRes;
        }

        /// <summary>
        /// The group shown, null until one is.
        /// </summary>
        public OrgGroupVM Group { get; set; }

        public IEnumerable GetChildren(object parent)
        {
            if (parent == null)
                return finalRes;
            if (parent is VisualGroupVM)
                return ((VisualGroupVM)parent).Items;
            return new ObservableCollection<object>();
        }

        public bool HasChildren(object parent)
        {
            if (parent == null)
                return finalRes.Count > 0;
            return parent is VisualGroupVM && ((VisualGroupVM)parent).Items.Count > 0;
        }
    }
}
