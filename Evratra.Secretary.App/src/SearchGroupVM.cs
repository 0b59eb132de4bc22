/*
 * A tree-list node for one named group of search results. It owns a sorted observable collection
 * of items and listens to it through ObjectCollectionChangedManager. Each change raises
 * ExpandableChanged and a property change for ItemsSubText, so the node's count text and expand
 * state stay current. A node whose Text is 'Similar' shows a prompt instead of a count until the
 * similar search completes or items arrive. Setting IsExpanded raises ExpandedChanged, and
 * IsEnabled always returns true.
 */
using Evratra.Secretary.Common;
using System.ComponentModel;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    class SearchGroupVM : BaseVM, System.ComponentModel.INotifyPropertyChanged, ITreeItem
    {
        WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs> objectCollectionChangedListener;

        public SearchGroupVM(string groupName)
        {
            GroupName = groupName;
            Text = groupName;
            // This replaces the collection created by the field initializer before the listener is
            // attached, so only this instance is watched.
            items = new DynamicSortedObservableCollection<object>();
            objectCollectionChangedListener = new WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs>(items_CollectionChanged);
            ObjectCollectionChangedManager.AddListener(items, objectCollectionChangedListener);
        }

        string groupName;
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; OnPropertyChanged(new PropertyChangedEventArgs("GroupName")); }
        }

        string text;
        public string Text
        {
            get { return text; }
            set { text = value; OnPropertyChanged(new PropertyChangedEventArgs("Text")); }
        }

        public string ItemsSubText
        {
            get { 
                // The rule tests Text, not GroupName. For example, 'Similar' with 0 items before
                // completion gives '(Click to find similar items)', and with 4 items it gives '(4
                // Items)'.
                if(Text == "Similar")
                {
                    if(Domain.Model.LSearch.SearchQuery.IsSimilarCompleted || Items.Count > 0)
                        return "(" + Items.Count + " Items)";
                    return "(Click to find similar items)";
                }
                return "(" + Items.Count + " Items)"; 
            }
        }

        DynamicSortedObservableCollection<object> items = new DynamicSortedObservableCollection<object>();
        public DynamicSortedObservableCollection<object> Items
        {
            get
            {
                return items;
            }
        }

        private void items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // IsExpandable is read after the change, so emptying the list reports false unless the
            // setter forced true.
            if (ExpandableChanged != null)
                ExpandableChanged(this, new ITreeItemEventArgs(IsExpandable));

            DoPropertyChanged("ItemsSubText");
        }

        bool isExpandable;
        public bool IsExpandable
        {
            get
            {
                // True with any items or when the setter forced it; setting it raises no event of
                // its own.
                return items.Count > 0 || isExpandable;
            }
            set
            {
                isExpandable = value;
            }
        }

        public event ExpandableChanged ExpandableChanged;

        bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // ExpandedChanged fires on every set, even when the value does not change.
                isExpanded = value;
                if (ExpandedChanged != null)
                    ExpandedChanged(this, new ITreeItemEventArgs(IsExpanded));
            }
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        public event EnabledChanged EnabledChanged;

        public DataVMColumns Columns
        {
            get { return DataVMColumns.GetDataVMColumns(); }
        }


        public event ExpandedChanged ExpandedChanged;

        public bool LevelOverride
        {
            get { return false; }
        }

        public int LevelIncrement
        {
            get { return -1; }
        }

        public bool IsSelected { get; set; }
    }
}
