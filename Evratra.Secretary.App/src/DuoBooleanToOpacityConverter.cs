/*
 * Multi-binding converter that gives an opacity from three flags: ticked, unticked and changed.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;


namespace Evratra.Secretary.App
{
    public class DuoBooleanToOpacityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool tickedComp = (bool)values[0];
            bool untickedComp = (bool)values[1];
            bool changedState = (bool)values[2];

            // Cases are checked in order: unticked gives 0.5, not ticked and unchanged gives 0.5,
            // not ticked but changed gives 0.8, and ticked gives 1. All three values must be bools
            // or the casts throw.
            if (untickedComp)
            {
                return 0.5;
            }

            if (!tickedComp && !changedState)
            {
                return 0.5;
            }

            if (!tickedComp && changedState)
            {
                return 0.8;
            }
            // Boxed as a double so Opacity receives the right type.
            return (double)1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
