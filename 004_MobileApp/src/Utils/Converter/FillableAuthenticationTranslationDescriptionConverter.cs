/*
 * Returns the login description stored under Login.{value}.Desc, so a value X reads Login.X.Desc;
 * a missing resource gives null, a null value gives the key Login..Desc, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class FillableAuthenticationTranslationDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resourceKey = $"Login.{value}.Desc";
            return Resources.AppResources.ResourceManager.GetString(resourceKey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
