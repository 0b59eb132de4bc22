/*
 * Converts a boolean into an opacity value for WPF bindings and back. True gives full opacity
 * (1.0) and false dims to 0.4. A value that is not a boolean, or not a double on the way back,
 * yields DependencyProperty.UnsetValue, so the binding treats it as having no value.
 */
using System;
using System.Windows.Data;

namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(Boolean), typeof(Double))]
    public class BooleanToOpacityConverterTwo : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Boolean)
            {
                Boolean b = (Boolean)value;
                if (b)
                {
                    return 1.0;
                }
                else
                    return 0.4;
            }
            else
                return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Double)
            {
                Double b = (Double)value;
                // Only an exact 1.0 maps back to true; 0.4, 0.99 and every other double give
                // false.
                if (b == 1.0)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return System.Windows.DependencyProperty.UnsetValue;
        }
    } 
}
