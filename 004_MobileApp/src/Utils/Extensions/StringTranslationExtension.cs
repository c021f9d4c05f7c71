namespace MobileApp.Utils.Extensions
{
    /// <summary>
    /// Translates a resource key in code, as TranslateExtension does in XAML.
    /// </summary>
    public static class StringTranslationExtension
    {
        public static string Instant(this string key) => TranslateExtension.Instant(key);

        public static string Translate(this string key) => TranslateExtension.Instant(key);
    }
}
