using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Evratra.Secretary.TreeListView.Tree
{
    /// <summary>
    /// A list whose rows are the TreeNodes of Model, flattened in display order: a node's expanded
    /// children follow it, and the rows follow the model's collections as they change.
    /// </summary>
    public class TreeList : ListView
    {
        ITreeModel model;
        TreeNode root;
        ObservableCollection<TreeNode> rows = new ObservableCollection<TreeNode>();

        public TreeList()
        {
            ItemsSource = rows;
        }

        public ITreeModel Model
        {
            get { return model; }
            set
            {
                if (root != null) root.Detach();
                model = value;
                root = (model == null) ? null : new TreeNode(this, null, null);
                ResetRows();
            }
        }

        internal void ResetRows()
        {
            List<TreeNode> flat = new List<TreeNode>();
            if (root != null) root.Flatten(flat);
            rows = new ObservableCollection<TreeNode>(flat);
            ItemsSource = rows;
        }

        internal void InsertRows(TreeNode node, ref int index)
        {
            List<TreeNode> flat = new List<TreeNode>();
            node.Flatten(flat);
            foreach (TreeNode n in flat) rows.Insert(index++, n);
        }

        internal void RemoveRows(int index, int count)
        {
            for (int i = 0; i < count; i++) rows.RemoveAt(index);
        }
    }
}
