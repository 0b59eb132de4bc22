using System;
using System.Windows;

namespace Evratra.Secretary.DragDrop
{
    /// <summary>
    /// A drag over a drop target: the dragged data (an IDataObject), the target element and the item
    /// under the mouse (a TreeView's data item, a TreeList's TreeNode, or null over empty space).
    /// </summary>
    public class DropInfo
    {
        internal DropInfo(object data, UIElement visualTarget, object targetItem)
        {
            Data = data;
            VisualTarget = visualTarget;
            TargetItem = targetItem;
            Effects = DragDropEffects.None;
        }

        public object Data { get; private set; }

        public UIElement VisualTarget { get; private set; }

        public object TargetItem { get; private set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// Adorner type (one of DropTargetAdorners) drawn over the target item while the drop is
        /// accepted; null for none.
        /// </summary>
        public Type DropTargetAdorner { get; set; }
    }
}
