/*
 * Maps a boolean to an opacity for WPF bindings. True dims the element to 0.4 and false gives full
 * opacity 1.0. Any value that is not a bool, including null, yields DependencyProperty.UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// Takes a true or false value and return the actual opposite value if double.
	/// </summary>	
	[ValueConversion(typeof(bool), typeof(double))]
	public class NegatedBooleanToOpacityConverterTwo : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				bool b = (bool)value;
				if (b)
					return 0.4;
				return 1.0;
			}
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is double)
			{
				double b = (double)value;
				// Only exactly 1.0 maps back to false; any other double, such as 0.4 or 0.7, maps
				// to true.
				if (b == 1.0)
					return false;
				return true;
			}
			return DependencyProperty.UnsetValue;
		}
	}
}
