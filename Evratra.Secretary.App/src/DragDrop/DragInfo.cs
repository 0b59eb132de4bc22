using System.Collections;
using System.Windows;

namespace Evratra.Secretary.DragDrop
{
    /// <summary>
    /// A drag about to start: the source element and the items dragged (the selected items when the
    /// press was on one of them, else the item pressed; a TreeList's items are its TreeNodes).
    /// </summary>
    public class DragInfo
    {
        internal DragInfo(UIElement visualSource, IEnumerable sourceItems)
        {
            VisualSource = visualSource;
            SourceItems = sourceItems;
            Effects = DragDropEffects.None;
        }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public UIElement VisualSource { get; private set; }

        public IEnumerable SourceItems { get; private set; }
    }
}
