using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Attached property that inherits down the tree; setting it true on a container removes the
    /// focus visual from every descendant.
    /// </summary>
    public class FocusVisualTreeChanger
    {
        public static bool GetIsChanged(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsChangedProperty);
        }

        public static void SetIsChanged(DependencyObject obj, bool value)
        {
            obj.SetValue(IsChangedProperty, value);
        }

        public static readonly DependencyProperty IsChangedProperty =
            DependencyProperty.RegisterAttached("IsChanged", typeof(bool), typeof(FocusVisualTreeChanger), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, IsChangedCallback));

        private static void IsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only true acts; setting it back to false does not restore any focus style.
            if (true.Equals(e.NewValue))
            {
                FrameworkContentElement fce = d as FrameworkContentElement;
                if (fce != null)
                {
                    fce.FocusVisualStyle = null;
                    return;
                }
                FrameworkElement fe = d as FrameworkElement;
                if (fe != null)
                {
                    fe.FocusVisualStyle = null;
                    return;
                }
            }
        }
    }

    [ValueConversion(typeof(string), typeof(Visibility))]
    class StringTovisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or empty text gives Hidden, not Collapsed, so the space is still kept in the
            // layout.
            if ((value != null) && (((string)value).Length > 0) && (!((string)value).Equals(string.Empty)))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
