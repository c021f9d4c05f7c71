/*
 * Shows one plausibility item as text: its PlausibilityCode name is looked up in the exception
 * resources for the language selected through the multilingual plugin, and the bare code name is
 * returned when that translation is missing or blank. Values that are not an
 * MtoExceptionPlausibilityItem give null.
 */
using System;
using System.Globalization;
using AppUtils.Exceptions;
using MobileApp.Resources;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class PlausibilityExceptionItemToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MtoExceptionPlausibilityItem plausibilityItem)
            {
                string plausibilityCodeToken = plausibilityItem.PlausibilityCode.ToString();
                string plausibilityText = ExceptionResource.ResourceManager.GetString(plausibilityCodeToken, Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo);

                if (!string.IsNullOrWhiteSpace(plausibilityText))
                {
                    return plausibilityText;
                }

                return plausibilityCodeToken;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
