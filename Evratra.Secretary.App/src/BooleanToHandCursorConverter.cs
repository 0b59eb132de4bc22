/*
 * Maps a bool binding value to a cursor for WPF data binding: true gives the hand cursor and false
 * the arrow. Converting back gives true only for the hand cursor and false for any other cursor.
 * Values of any other type, null included, yield DependencyProperty.UnsetValue in both directions,
 * so the binding falls back to its default.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(bool), typeof(Cursor))]
    public class BooleanToHandCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool val = (bool)value;
                if (val)
                    return Cursors.Hand;
                else
                    return Cursors.Arrow;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            if (value is Cursor)
            {
                Cursor val = (Cursor)value;
                if (val == Cursors.Hand)
                    return true;
                else
                    return false;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
