/*
 * One-way converter: a positive int gives true, while zero, negatives, null or any non-int give
 * false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;


namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(int), typeof(bool))]
    class IntToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value > 0)
                    return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding there is no value to write back, so the source is left
            // unchanged.
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
