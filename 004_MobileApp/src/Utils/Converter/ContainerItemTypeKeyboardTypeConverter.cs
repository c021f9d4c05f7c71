/*
 * Chooses the on-screen keyboard for an entry field from the bound container item type: web
 * addresses get the URL keyboard, email the email keyboard, mobile numbers the telephone keyboard
 * and passwords the plain keyboard. Plain strings, enum values without their own case and any
 * value that is not an MtoContainerItemType get Keyboard.Default. The conversion is one-way;
 * ConvertBack throws.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class ContainerItemTypeKeyboardTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MtoContainerItemType containerItemType;
            // A null or differently typed binding value fails this test and falls back to the
            // default keyboard rather than throwing.
            if (value is MtoContainerItemType v)
                containerItemType = v;
            else
                return Keyboard.Default;

            switch (containerItemType)
            {
                case MtoContainerItemType.String:
                    return Keyboard.Default;
                case MtoContainerItemType.WebUrl:
                    return Keyboard.Url;
                case MtoContainerItemType.Email:
                    return Keyboard.Email;
                case MtoContainerItemType.MobileNumber:
                    return Keyboard.Telephone;
                case MtoContainerItemType.Password:
                    return Keyboard.Plain;
                default:
                    return Keyboard.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
