using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The results list of the Organiser, Search and Browse panes: a TreeList whose rows carry cells
    /// named ColumnIcon, ColumnA (ColumnAAppend), ColumnB and ColumnC (ResultsView.xaml), which the
    /// panes test on clicks.
    /// </summary>
    public class ResultsView : TreeList
    {
        /// <summary>
        /// False for a list of one folder's contents: the second column shows the date, named
        /// ColumnB, in the width of column C.
        /// </summary>
        public static readonly DependencyProperty ShowLocationProperty =
            DependencyProperty.Register("ShowLocation", typeof(bool), typeof(ResultsView),
                new PropertyMetadata(true, (d, e) => ((ResultsView)d).Items.Refresh()));

        public ResultsView()
        {
            ResourceDictionary look = new ResourceDictionary();
            look.Source = new Uri("/Evratra.Secretary.App;component/ResultsView.xaml", UriKind.Relative);
            Resources.MergedDictionaries.Add(look);
            Style = (Style)look["ResultsViewStyle"];
        }

        public bool ShowLocation
        {
            get { return (bool)GetValue(ShowLocationProperty); }
            set { SetValue(ShowLocationProperty, value); }
        }

        /// <summary>
        /// Gives the keyboard focus back to the selected row.
        /// </summary>
        public void RefocusSelected()
        {
            if (SelectedItem == null) return;
            ScrollIntoView(SelectedItem);
            IInputElement row = ItemContainerGenerator.ContainerFromItem(SelectedItem) as IInputElement;
            if (row != null) Keyboard.Focus(row);
        }

        /// <summary>
        /// Scrolls to the top left.
        /// </summary>
        public void ScrollToOrigin()
        {
            ScrollViewer sv = FindScrollViewer(this);
            if (sv == null) return;
            sv.ScrollToTop();
            sv.ScrollToLeftEnd();
        }

        static ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer) return (ScrollViewer)d;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                ScrollViewer sv = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
                if (sv != null) return sv;
            }
            return null;
        }
    }

    /// <summary>
    /// Picks the cells template of a row by its view model's class: the template keyed with the
    /// name of the nearest class in its chain (BrowseGroupVM, DataVM, OrgGroupVM, SearchGroupVM),
    /// the key with "NoLocation" after it first when the list hides the location.
    /// </summary>
    public class ResultsRowTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DependencyObject d = container;
            while (d != null && !(d is ResultsView)) d = VisualTreeHelper.GetParent(d);
            ResultsView view = d as ResultsView;
            FrameworkElement lookup = (view != null) ? view : container as FrameworkElement;
            if (item == null || lookup == null) return null;

            bool showLocation = (view == null) || view.ShowLocation;
            for (Type t = item.GetType(); t != null; t = t.BaseType)
            {
                DataTemplate template = null;
                if (!showLocation) template = lookup.TryFindResource(t.Name + "NoLocation") as DataTemplate;
                if (template == null) template = lookup.TryFindResource(t.Name) as DataTemplate;
                if (template != null) return template;
            }
            return null;
        }
    }

    /// <summary>
    /// An indent level (SpaceIndent) to a left margin.
    /// </summary>
    public class ResultsIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness((value is int) ? (int)value * 12 : 0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
