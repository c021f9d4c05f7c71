/*
 * Looks up a display string in the app resources under the key parameter.value, with the converter
 * parameter as prefix. A null or empty value gives an empty string, and a missing resource gives a
 * visible Resource not found text naming the key.
 */
using System;
using System.Globalization;
using MobileApp.Resources;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Converts a string to an resource object
    /// </summary>
    public class GetStringResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string objectName = System.Convert.ToString(value);
            if (string.IsNullOrEmpty(objectName))
            {
                return "";
            }

            // Parameter Status and value Open give Status.Open; a null parameter converts to an
            // empty string and leaves a leading dot.
            string resourceKey = System.Convert.ToString(parameter) + "." + objectName;
            string resourceValue = AppResources.ResourceManager.GetString(resourceKey);
            if (resourceValue == null)
            {
                return "Resource not found: " + resourceKey;
            }

            return resourceValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
