/*
 * Translates an AutomaticSyncMode into its settings label under the key
 * Settings.AutoSyncMode.{member}; TranslateExtension returns Resource:: plus the key when no
 * translation exists, other values pass through unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using MobileApp.Resources;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Enums;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class SyncModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AutomaticSyncMode syncMode)
            {
                return TranslateExtension.Instant($"Settings.AutoSyncMode.{syncMode}");
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
