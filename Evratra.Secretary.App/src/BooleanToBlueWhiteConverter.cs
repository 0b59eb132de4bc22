/*
 * Multi-binding converter choosing a brush: white only when the first two values are both true
 * bools, otherwise one shared blue brush; at least two values must be supplied.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;


namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class BooleanToBlueWhiteConverter : IMultiValueConverter
    {        
        static Brush bblue = new SolidColorBrush(Color.FromRgb(49, 106, 197));

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value[0] is bool && (bool)value[0] && value[1] is bool && (bool)value[1])
                return Brushes.White;
            return bblue;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Maps back by reference comparison: Brushes.White gives two trues, any other brush
            // gives two falses, and a non-brush leaves both sources unset.
            if (value is Brush)
            {
                var b = (Brush)value;
                if (b == Brushes.White)
                    return new object[] { true, true };
                return new object[] { false, false };
            }
            else
                return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }
}
