using System;
using System.Globalization;
using Xamarin.Forms;

namespace TrackerApp.Converters
{
    /// <summary>
    /// Negates a bool in both directions, so a view can show while a flag is false.
    /// </summary>
    public class BoolToOppositeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag ? !flag : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag ? !flag : value;
        }
    }
}
