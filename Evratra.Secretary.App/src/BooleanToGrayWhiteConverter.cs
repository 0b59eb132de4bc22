/*
 * WPF value converter that turns a bool into a background color, true to White and false to
 * LightGray, and back again; any input of another type gives DependencyProperty.UnsetValue so the
 * binding falls back to its default.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Evratra.Secretary.App
{
    [ValueConversion(typeof(bool), typeof(Color))]
	public class BooleanToGrayWhiteConverter : IValueConverter
	{
	    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	    {
	      //returns White for true and LightGray for false
	      if (value is bool)
		  {
		  	bool background = (bool)value;
		  	if (background){
				return Colors.White;			
			} else {
				return Colors.LightGray;
			}
	      }
	      return DependencyProperty.UnsetValue;
	    }

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
	      if (value is Color)
		  {
		  	// Only exact White maps back to true; any other color, not just LightGray, gives
		  	// false.
		  	if ((Color)value == Colors.White){
				return true;			
			} else {
				return false;
			}
	      }		
	      return DependencyProperty.UnsetValue;
	    }
	 }
}
