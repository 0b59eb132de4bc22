/*
 * WPF value converters that turn a bound value into a Boolean for one-way bindings. One tests
 * whether a string is non-empty, and the other tests whether an int exceeds 1.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Evratra.Secretary.Common;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    #region StringLenBoolConv
    [ValueConversion(typeof(String), typeof(Boolean))]
    internal class StringLenToBooleanConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // null or a zero-length string gives false, and any other string gives true; a value
            // that is not a string makes the cast throw InvalidCastException.
            if (value == null || ((String)value).Length <= 0 || ((String)value).Equals(String.Empty))
                return false;
            else return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DependencyProperty.UnsetValue tells the binding that no value was
            // produced, so the source is never updated.
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
    #endregion

    #region IntAboveOneToBooleanConverter
    [ValueConversion(typeof(int), typeof(Boolean))]
    internal class IntAboveOneToBooleanConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int counts: 2 gives true, while 1, 0, negatives, null and other numeric
            // types such as long or double give false.
            if (value is int && (int)value > 1)
                return true;
            else return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
    #endregion
}
