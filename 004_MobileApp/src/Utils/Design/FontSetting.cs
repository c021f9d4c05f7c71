namespace MobileApp.Utils.Design
{
    /// <summary>
    /// Font family names of the app fonts: iOS names and Android "file#family" names.
    /// </summary>
    public static class FontSetting
    {
        public const string BoldFont = "ChronicaPro-Bold";
        public const string AndroidBoldFont = "ChronicaPro-Bold.otf#ChronicaPro-Bold";
        public const string BookFont = "ChronicaPro-Book";
        public const string AndroidBookFont = "ChronicaPro-Book.otf#ChronicaPro-Book";
        public const string RegularFont = "ChronicaPro-Regular";
    }
}
