/*
 * WPF value converter that inverts a boolean in both directions: true becomes false going to the
 * target, and a false written back becomes true. A non-bool value, null included, returns
 * DependencyProperty.UnsetValue, so the binding uses its fallback or default value.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class NotBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool input = (bool)value;
                return !input;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool input = (bool)value;
                return !input;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
