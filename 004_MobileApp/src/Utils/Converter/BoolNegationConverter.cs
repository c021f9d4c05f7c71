using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Inverts a bool (used for IsVisible/IsEnabled), both directions; a value that is not true counts
    /// as false.
    /// </summary>
    public class BoolNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
