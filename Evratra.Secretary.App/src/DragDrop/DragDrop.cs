using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Evratra.Secretary.DragDrop
{
    /// <summary>
    /// Attached properties that make an items control (a ListBox such as TreeList, or a TreeView) a
    /// drag source handing its items to an IDragSource, or a drop target asking an IDropTarget.
    /// </summary>
    public static class DragDrop
    {
        #region Attached properties

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement el = (UIElement)d;
            el.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            el.PreviewMouseMove -= Source_PreviewMouseMove;
            el.PreviewMouseLeftButtonUp -= Source_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                el.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                el.PreviewMouseMove += Source_PreviewMouseMove;
                el.PreviewMouseLeftButtonUp += Source_PreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement el = (UIElement)d;
            el.AllowDrop = (bool)e.NewValue;
            el.PreviewDragEnter -= Target_PreviewDragOver;
            el.PreviewDragOver -= Target_PreviewDragOver;
            el.PreviewDragLeave -= Target_PreviewDragLeave;
            el.PreviewDrop -= Target_PreviewDrop;
            if ((bool)e.NewValue)
            {
                el.PreviewDragEnter += Target_PreviewDragOver;
                el.PreviewDragOver += Target_PreviewDragOver;
                el.PreviewDragLeave += Target_PreviewDragLeave;
                el.PreviewDrop += Target_PreviewDrop;
            }
        }

        #endregion

        #region Drag source

        static UIElement dragSource;
        static FrameworkElement dragContainer;
        static Point dragStart;
        /// <summary>
        /// A press on one item of a multi-selection selects it alone only at release, so that a
        /// drag can take the whole selection.
        /// </summary>
        static ListBoxItem pendingSelect;

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragSource = null;
            pendingSelect = null;
            if (e.ClickCount != 1) return;

            UIElement el = (UIElement)sender;
            FrameworkElement container = FindContainer(el, e.OriginalSource as DependencyObject);
            if (container == null) return;

            dragSource = el;
            dragContainer = container;
            dragStart = e.GetPosition(el);

            ListBox list = el as ListBox;
            ListBoxItem lbi = container as ListBoxItem;
            if (list != null && lbi != null && lbi.IsSelected && list.SelectedItems.Count > 1 &&
                Keyboard.Modifiers == ModifierKeys.None)
            {
                pendingSelect = lbi;
                e.Handled = true;
            }
        }

        private static void Source_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox list = (pendingSelect == null) ? null : ItemsControl.ItemsControlFromItemContainer(pendingSelect) as ListBox;
            if (list != null)
            {
                list.SelectedItem = list.ItemContainerGenerator.ItemFromContainer(pendingSelect);
                pendingSelect.Focus();
            }
            dragSource = null;
            pendingSelect = null;
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragSource != sender || e.LeftButton != MouseButtonState.Pressed) return;

            Point p = e.GetPosition(dragSource);
            if (Math.Abs(p.X - dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(p.Y - dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            UIElement src = dragSource;
            FrameworkElement container = dragContainer;
            dragSource = null;
            pendingSelect = null;

            IDragSource handler = GetDragHandler(src);
            if (handler == null) return;

            DragInfo info = new DragInfo(src, SourceItems(src, container));
            handler.StartDrag(info);
            if (info.Data != null && info.Effects != DragDropEffects.None)
            {
                global::System.Windows.DragDrop.DoDragDrop(src, info.Data, info.Effects);
            }
        }

        static IEnumerable SourceItems(UIElement src, FrameworkElement container)
        {
            ListBox list = src as ListBox;
            if (list != null && container is ListBoxItem && ((ListBoxItem)container).IsSelected)
            {
                return new List<object>(list.SelectedItems.Cast<object>());
            }
            return new List<object>() { ItemOf(container) };
        }

        #endregion

        #region Drop target

        static Adorner adorner;

        private static void Target_PreviewDragOver(object sender, DragEventArgs e)
        {
            UIElement el = (UIElement)sender;
            IDropTarget handler = GetDropHandler(el);
            if (handler == null) return;

            FrameworkElement container = FindContainer(el, e.OriginalSource as DependencyObject);
            DropInfo info = new DropInfo(e.Data, el, ItemOf(container));
            handler.DragOver(info);

            e.Effects = info.Effects;
            ShowAdorner(info.Effects == DragDropEffects.None ? null : AdornedPart(el, container), info.DropTargetAdorner);
            e.Handled = true;
        }

        private static void Target_PreviewDragLeave(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);
        }

        private static void Target_PreviewDrop(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);

            UIElement el = (UIElement)sender;
            IDropTarget handler = GetDropHandler(el);
            if (handler == null) return;

            FrameworkElement container = FindContainer(el, e.OriginalSource as DependencyObject);
            DropInfo info = new DropInfo(e.Data, el, ItemOf(container));
            handler.DragOver(info);
            if (info.Effects != DragDropEffects.None)
            {
                handler.Drop(info);
            }
            e.Effects = info.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// A tree item's own header, not its children; else the item, or the whole target.
        /// </summary>
        static UIElement AdornedPart(UIElement target, FrameworkElement container)
        {
            if (container == null) return target;
            TreeViewItem tvi = container as TreeViewItem;
            if (tvi != null && tvi.Template != null)
            {
                UIElement header = tvi.Template.FindName("PART_Header", tvi) as UIElement;
                if (header != null) return header;
            }
            return container;
        }

        static void ShowAdorner(UIElement target, Type type)
        {
            if (adorner != null && adorner.AdornedElement == target && adorner.GetType() == type) return;

            if (adorner != null)
            {
                AdornerLayer old = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (old != null) old.Remove(adorner);
                adorner = null;
            }
            if (target == null || type == null) return;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null) return;
            adorner = (Adorner)Activator.CreateInstance(type, target);
            layer.Add(adorner);
        }

        #endregion

        /// <summary>
        /// The item container (list or tree item) of the element under the mouse, inside root; null
        /// over empty space, scroll bars or headers.
        /// </summary>
        static FrameworkElement FindContainer(UIElement root, DependencyObject d)
        {
            while (d != null && d != root)
            {
                if (d is ListBoxItem || d is TreeViewItem) return (FrameworkElement)d;
                d = (d is Visual) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return null;
        }

        static object ItemOf(FrameworkElement container)
        {
            if (container == null) return null;
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            return (owner == null) ? container.DataContext : owner.ItemContainerGenerator.ItemFromContainer(container);
        }
    }
}
