// Stand-in for the Plugin.Multilingual package (not served): the device's UI culture and the culture the app
// translates into (the device's until set).
using System.Globalization;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        public static Multilingual Current { get; } = new Multilingual();
    }

    public class Multilingual
    {
        private CultureInfo _currentCultureInfo;

        public CultureInfo CurrentCultureInfo
        {
            get => _currentCultureInfo ?? DeviceCultureInfo;
            set => _currentCultureInfo = value;
        }

        /// <summary>The device's language setting.</summary>
        public CultureInfo DeviceCultureInfo => CultureInfo.CurrentUICulture;
    }
}
