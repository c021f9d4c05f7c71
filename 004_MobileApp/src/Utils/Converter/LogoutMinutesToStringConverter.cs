/*
 * Turns an auto-logout time in minutes into its settings label: 0 shows the deactivated text, 1, 2
 * and 5 have their own translations, and any other integer is formatted into a generic minutes
 * template. Non-integer values pass through unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Enums;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class LogoutMinutesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int time)
            {
                switch (time)
                {
                    case 0:
                        return TranslateExtension.Instant("Settings.AutoLogoutDeactivated");
                    case 1:
                        return TranslateExtension.Instant("Settings.AutoLogout1Minutes");
                    case 2:
                        return TranslateExtension.Instant("Settings.AutoLogout2Minutes");
                    case 5:
                        return TranslateExtension.Instant("Settings.AutoLogout5Minutes");
                    default:
                        // Negative and large values land here too; for example 10 is passed as the
                        // template's first format argument.
                        return string.Format(TranslateExtension.Instant("Settings.AutoLogoutOtherMinutes"), time);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
