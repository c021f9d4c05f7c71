using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Turns a tag's stored colour (an int, 0xAARRGGBB) into a Color; 0 is transparent.
    /// </summary>
    public class TagColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int tagColor ? TagHelper.ConvertTagColor(tagColor) ?? Color.Transparent : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
