/*
 * Maps a strength score, capped at 100, to a color running from red toward green.
 */
using Xamarin.Forms;

namespace MobileApp.Utils
{
    public static class PasswordQualityHelper
    {
        public static Color GetPasswordQualityColor(int strength, int alpha = 255)
        {
            if (strength > 100)
                strength = 100;

            var r = 100;
            var b = 0;
            var g = strength * 2;
            // For example, 30 gives r 100 and g 60; 75 gives r 50 and g 100.
            if (strength >= 50)
            {
                r = (100 - strength) * 2;
                g = 100;
            }

            return Color.FromRgba(r, g, b, alpha);
        }
    }
}
