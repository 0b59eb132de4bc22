using System.Windows;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Tree view whose item containers are EvratraTreeViewItems, with a lookup of the container of
    /// any item, at any depth.
    /// </summary>
    public class EvratraTreeView : TreeView
    {
        /// <summary>
        /// The container of item, or null when item is null or has no container yet (under a
        /// collapsed or unrealised parent).
        /// </summary>
        public TreeViewItem ContainerFromItem(object item)
        {
            return ContainerFromItem(this, item);
        }

        static TreeViewItem ContainerFromItem(ItemsControl parent, object item)
        {
            if (item == null) return null;

            TreeViewItem found = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (found != null) return found;

            foreach (object child in parent.Items)
            {
                ItemsControl sub = parent.ItemContainerGenerator.ContainerFromItem(child) as ItemsControl;
                if (sub != null)
                {
                    found = ContainerFromItem(sub, item);
                    if (found != null) return found;
                }
            }
            return null;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvratraTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is EvratraTreeViewItem;
        }
    }

    public class EvratraTreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvratraTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is EvratraTreeViewItem;
        }
    }
}
