/*
 * Turns a bool into an opacity for WPF binding, with true giving 1.0 and false giving 0.0.
 * Converting back yields true only for a boxed double exactly equal to 1, so 0.5 or 0.999 both
 * give false. A boxed int such as 1 is not a double and yields DependencyProperty.UnsetValue, as
 * any non-bool input does in the forward direction.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(bool), typeof(double))]
    public class BooleanToOpaqueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool val = (bool)value;
                if (val)
                    return (double)1;
                else
                    return (double)0;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                if (val == (double)1)
                    return true;
                else
                    return false;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
