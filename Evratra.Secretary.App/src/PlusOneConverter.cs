/*
 * Raises an int binding value to at least 3, so 1 becomes 3 and 5 stays 5. Non-int values and
 * every ConvertBack call return DependencyProperty.UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Evratra.Secretary.App
{

	[ValueConversion(typeof(int), typeof(int))]
		public class PlusOneConverter : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if(value is int)
			{
				int val = (int) value;
				if (val<3)
					val = 3;
				return val;
			}
			else
			{
				return DependencyProperty.UnsetValue;
			}
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
		#endregion
	}
}
