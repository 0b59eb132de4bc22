using System;

namespace Evratra.Secretary.TreeListView.Tree
{
    public delegate void ExpandableChanged(object sender, ITreeItemEventArgs e);

    public delegate void ExpandedChanged(object sender, ITreeItemEventArgs e);

    public delegate void EnabledChanged(object sender, ITreeItemEventArgs e);

    /// <summary>
    /// Carries the new value of the state that changed.
    /// </summary>
    public class ITreeItemEventArgs : EventArgs
    {
        public ITreeItemEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }

    /// <summary>
    /// A model item that tells its TreeNode how to show it. With LevelOverride set, the item's row
    /// moves LevelIncrement levels from where its parent puts it; a row that lands above level 0
    /// is not drawn and its children stand in its place.
    /// </summary>
    public interface ITreeItem
    {
        bool IsExpandable { get; }

        event ExpandableChanged ExpandableChanged;

        bool IsExpanded { get; set; }

        event ExpandedChanged ExpandedChanged;

        bool IsEnabled { get; }

        event EnabledChanged EnabledChanged;

        bool LevelOverride { get; }

        int LevelIncrement { get; }

        bool IsSelected { get; set; }
    }
}
