using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Evratra.Secretary.App;

namespace Evratra.Secretary.TreeListView.Tree
{
    /// <summary>
    /// One row of a TreeList, holding the model item in Tag. While expanded it holds a node for each
    /// child the model gives and follows the children collection. The root, and any node that its
    /// item's LevelOverride lifts above level 0, draws no row and stays expanded.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        TreeList tree;
        TreeNode parent;
        object tag;
        ITreeItem item;
        int level;
        bool isSelected;
        bool detached;

        /// <summary>
        /// Null while collapsed.
        /// </summary>
        List<TreeNode> children;
        INotifyCollectionChanged source;

        WeakEventListener<ITreeItemEventArgs> expandableListener;
        WeakEventListener<ITreeItemEventArgs> expandedListener;
        WeakEventListener<ITreeItemEventArgs> enabledListener;

        public event PropertyChangedEventHandler PropertyChanged;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            this.tree = tree;
            this.parent = parent;
            this.tag = tag;
            item = tag as ITreeItem;
            level = (parent == null) ? -1 : parent.level + 1;

            if (item != null)
            {
                if (item.LevelOverride) level += item.LevelIncrement;

                expandableListener = new WeakEventListener<ITreeItemEventArgs>(Item_ExpandableChanged);
                ExpandableChangedManager.AddListener(item, expandableListener);
                expandedListener = new WeakEventListener<ITreeItemEventArgs>(Item_ExpandedChanged);
                ExpandedChangedManager.AddListener(item, expandedListener);
                enabledListener = new WeakEventListener<ITreeItemEventArgs>(Item_EnabledChanged);
                EnabledChangedManager.AddListener(item, enabledListener);
            }

            if (!IsVisible || (item != null && item.IsExpanded)) LoadChildren();
        }

        #region Properties

        public object Tag
        {
            get { return tag; }
        }

        public int Level
        {
            get { return level; }
        }

        public bool IsExpandable
        {
            get
            {
                // A null item below the root has no children: the model would take it for the root.
                if (tag == null || tree.Model == null || !tree.Model.HasChildren(tag)) return false;
                return item == null || item.IsExpandable;
            }
        }

        public bool IsExpanded
        {
            get { return children != null; }
            set
            {
                if (!IsVisible || detached || value == IsExpanded) return;

                if (value) Expand();
                else Collapse();

                if (item != null && item.IsExpanded != value) item.IsExpanded = value;
            }
        }

        public bool IsEnabled
        {
            get { return item == null || item.IsEnabled; }
        }

        /// <summary>
        /// Follows the row's selection and passes it on to the item.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                if (item != null) item.IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        internal bool IsVisible
        {
            get { return level >= 0; }
        }

        #endregion

        #region Rows

        /// <summary>
        /// Adds this node's rows, and those of its expanded descendants, in display order.
        /// </summary>
        internal void Flatten(IList<TreeNode> rows)
        {
            if (IsVisible) rows.Add(this);
            if (children != null)
                foreach (TreeNode c in children) c.Flatten(rows);
        }

        int VisibleCount()
        {
            int n = IsVisible ? 1 : 0;
            if (children != null)
                foreach (TreeNode c in children) n += c.VisibleCount();
            return n;
        }

        /// <summary>
        /// Row index of this node, or of its first descendant row when it draws none.
        /// </summary>
        int RowStart()
        {
            if (parent == null) return 0;
            return parent.ChildRowStart(parent.children.IndexOf(this));
        }

        int ChildRowStart(int index)
        {
            int row = RowStart() + (IsVisible ? 1 : 0);
            for (int i = 0; i < index; i++) row += children[i].VisibleCount();
            return row;
        }

        #endregion

        #region Children

        void LoadChildren()
        {
            children = new List<TreeNode>();
            IEnumerable src = (tree.Model == null) ? null : tree.Model.GetChildren(tag);
            if (src == null) return;

            foreach (object o in src) children.Add(new TreeNode(tree, this, o));

            source = src as INotifyCollectionChanged;
            if (source != null) CollectionChangedEventManager.AddHandler(source, Source_CollectionChanged);
        }

        void UnloadChildren()
        {
            if (source != null)
            {
                CollectionChangedEventManager.RemoveHandler(source, Source_CollectionChanged);
                source = null;
            }
            if (children != null)
            {
                foreach (TreeNode c in children) c.Detach();
                children = null;
            }
        }

        /// <summary>
        /// Stops listening to the model for this node and all below it.
        /// </summary>
        internal void Detach()
        {
            detached = true;
            UnloadChildren();
            if (item != null)
            {
                ExpandableChangedManager.RemoveListener(item, expandableListener);
                ExpandedChangedManager.RemoveListener(item, expandedListener);
                EnabledChangedManager.RemoveListener(item, enabledListener);
            }
        }

        void Expand()
        {
            LoadChildren();
            int row = ChildRowStart(0);
            foreach (TreeNode c in children) tree.InsertRows(c, ref row);
            OnPropertyChanged("IsExpanded");
        }

        void Collapse()
        {
            tree.RemoveRows(ChildRowStart(0), VisibleCount() - 1);
            UnloadChildren();
            OnPropertyChanged("IsExpanded");
        }

        /// <summary>
        /// Reads the children again from the model, for a reset or a change whose place is unknown.
        /// </summary>
        void Reload()
        {
            if (detached || children == null) return;

            int row = ChildRowStart(0);
            int count = VisibleCount() - (IsVisible ? 1 : 0);
            UnloadChildren();
            LoadChildren();

            if (parent == null)
            {
                tree.ResetRows();
                return;
            }
            tree.RemoveRows(row, count);
            foreach (TreeNode c in children) tree.InsertRows(c, ref row);
        }

        void InsertChildren(int index, IList items)
        {
            int row = ChildRowStart(index);
            for (int i = 0; i < items.Count; i++)
            {
                TreeNode n = new TreeNode(tree, this, items[i]);
                children.Insert(index + i, n);
                tree.InsertRows(n, ref row);
            }
        }

        void RemoveChildren(int index, int count)
        {
            int row = ChildRowStart(index);
            int rows = 0;
            for (int i = index; i < index + count; i++) rows += children[i].VisibleCount();
            tree.RemoveRows(row, rows);

            for (int i = index; i < index + count; i++) children[i].Detach();
            children.RemoveRange(index, count);
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Off the UI thread the indexes may be stale by the time the rows can change, so the
            // children are read again there.
            if (!tree.Dispatcher.CheckAccess())
            {
                tree.Dispatcher.BeginInvoke(new Action(Reload));
                return;
            }
            if (detached || children == null) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewStartingIndex < 0) Reload();
                    else InsertChildren(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex < 0) Reload();
                    else RemoveChildren(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex < 0 || e.NewStartingIndex < 0) Reload();
                    else
                    {
                        RemoveChildren(e.OldStartingIndex, e.OldItems.Count);
                        InsertChildren(e.NewStartingIndex, e.NewItems);
                    }
                    break;
                default:
                    Reload();
                    break;
            }
            OnPropertyChanged("IsExpandable");
        }

        #endregion

        #region Item events

        void OnUIThread(Action a)
        {
            if (tree.Dispatcher.CheckAccess()) a();
            else tree.Dispatcher.BeginInvoke(a);
        }

        private void Item_ExpandableChanged(object sender, ITreeItemEventArgs e)
        {
            OnUIThread(() => OnPropertyChanged("IsExpandable"));
        }

        private void Item_ExpandedChanged(object sender, ITreeItemEventArgs e)
        {
            OnUIThread(() => IsExpanded = item.IsExpanded);
        }

        private void Item_EnabledChanged(object sender, ITreeItemEventArgs e)
        {
            OnUIThread(() => OnPropertyChanged("IsEnabled"));
        }

        #endregion

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
