using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Evratra.Secretary.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight
        {
            get { return typeof(DropTargetHighlightAdorner); }
        }
    }

    /// <summary>
    /// Shades the target item's area.
    /// </summary>
    class DropTargetHighlightAdorner : Adorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush fill = new SolidColorBrush(Color.FromArgb(0x40, 0x33, 0x99, 0xFF));
            drawingContext.DrawRectangle(fill, new Pen(Brushes.SteelBlue, 1), new Rect(AdornedElement.RenderSize));
        }
    }
}
