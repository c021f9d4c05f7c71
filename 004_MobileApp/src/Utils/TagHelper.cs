using System;
using Xamarin.Forms;

namespace MobileApp.Utils
{
    /// <summary>
    /// Hilfskalsse für den Umgang mit TAGs
    /// </summary>
    public static class TagHelper
    {
        /// <summary>
        /// Gibt für den HTML (JALROTOR) Coderelevante Farbwert die Xamarin FarbRelevante Information zurück
        /// </summary>
        /// <param name="tagColor">HTML Farbinformation</param>
        /// <returns></returns>
        public static Color? ConvertTagColor(Int32 tagColor)
        {
            // Zero is treated as transparent, because alpha 0 with no color bits would otherwise
            // give a fully transparent black.
            if (tagColor == 0) // Transparent backColor, jump out here because the byte resolver returns maxvalues if no color is passed
                return Color.Transparent;

            // Bytes are little-endian on the supported platforms, so the int is read as
            // 0xAARRGGBB: byte 0 is blue, byte 1 green, byte 2 red, byte 3 alpha.
            byte[] bytes = BitConverter.GetBytes(tagColor);

            // GetBytes of an Int32 always returns 4 bytes, so this branch does not run.
            if (bytes.Length < 4)
                return null;

            // Konvertiere den Hex-Wert, in unser xamarinbesonderes Farbdarstellungsformat
            return Color.FromRgba(bytes[2], bytes[1], bytes[0], bytes[3]);
        }
    }
}
