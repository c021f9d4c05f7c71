/*
 * Colors a single character for a typing aid: characters that are neither letter nor digit,
 * digits, and letters each get their own color. Each color comes from its property when set,
 * otherwise from a TypingAid color entry in the application resources. Null yields Transparent and
 * non-char values pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// This just returns a color depending on the passed char value.
    /// </summary>
    public class GetCharForegroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Leaving one of these null makes Convert read the matching application resource on every
        /// call; the 'as Color?' cast gives null if that entry is not a Color.
        /// </summary>
        public Color? LetterColor { get; set; }
        public Color? NumberColor { get; set; }
        public Color? SpecialCharColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Color.Transparent;
            }

            if (value is char charValue)
            {
                if (!Char.IsLetterOrDigit(charValue))
                {
                    return SpecialCharColor ?? Application.Current.Resources["TypingAidSpecialCharColor"] as Color?;
                }

                if (Char.IsNumber(charValue))
                {
                    return NumberColor ?? Application.Current.Resources["TypingAidNumberColor"] as Color?;
                }

                return LetterColor ?? Application.Current.Resources["TypingAidLetterColor"] as Color?;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
