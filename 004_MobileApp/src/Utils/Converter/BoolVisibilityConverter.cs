using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Turns a bool into a visibility (IsVisible); anything that is not true gives false.
    /// </summary>
    public class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b;
        }
    }
}
