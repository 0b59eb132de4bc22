/*
 * Tree item that holds arbitrary child objects as a group in the tree list. It starts expanded and
 * reports itself expandable whenever it has a collection. Each change in its items is forwarded as
 * an ExpandableChanged notification, and it reports itself as disabled.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    class VisualGroupVM : ITreeItem
    {
        WeakEventListener<NotifyCollectionChangedEventArgs> objectCollectionChangedListener;

        ObservableCollection<object> items;

        public VisualGroupVM()
        {
            // Assigned through the property, so construction also expands the group and subscribes
            // to the collection's changes.
            Items = new ObservableCollection<object>();
        }

        public ObservableCollection<object> Items
        {
            get { return items; }
            // Each assignment expands the group if it is collapsed and subscribes to the new
            // collection with a fresh listener, which replaces the field's reference to the
            // previous one.
            set
            {
                items = value;
                if (!IsExpanded) IsExpanded = true;
                objectCollectionChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(items_CollectionChanged);
                ObjectCollectionChangedManager.AddListener(items, objectCollectionChangedListener);
            }
        }

        #region ITreeItem Members

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ExpandableChanged != null)
                ExpandableChanged(this, new ITreeItemEventArgs(IsExpandable));
        }

        public bool IsExpandable
        {
            // True whenever a collection is set, even an empty one, so the notifications from
            // items_CollectionChanged carry true while a collection is set.
            get { return items == null ? false : true; }
        }

        public event ExpandableChanged ExpandableChanged;

        bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            // Raises ExpandedChanged on every assignment, even when the value is unchanged.
            set
            {
                isExpanded = value;
                if (ExpandedChanged != null)
                    ExpandedChanged(this, new ITreeItemEventArgs(IsExpanded));
            }
        }

        public bool IsEnabled
        {
            // Always false, whereas FolderVM always reports true.
            get { return false; }
        }

        public event EnabledChanged EnabledChanged;

        public event ExpandedChanged ExpandedChanged;

        public bool LevelOverride
        {
            get { return true; }
        }

        public int LevelIncrement
        {
            get { return -1; }
        }

        public bool IsSelected { get; set; }

        #endregion
    }
}
