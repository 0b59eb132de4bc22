using System.Collections;

namespace Evratra.Secretary.TreeListView.Tree
{
    /// <summary>
    /// Gives a TreeList its rows: the children of an item, with null standing for the root.
    /// </summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);

        bool HasChildren(object parent);
    }
}
