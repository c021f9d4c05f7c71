using System;
using System.Reflection;
using System.Resources;
using MobileApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Multilingual;
using System.Globalization;

namespace MobileApp.Utils.Extensions
{
    /// <summary>
    /// This XAML translation extension will ensure we don't use hardcoded strings and always a translation to manage the project translations (German, English...)
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "MobileApp.Resources.AppResources";

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                // Return an empty value when no value was assigned to the extension
                return "";
            }

            // The culture comes from the multilingual plugin on every call, so a language switch
            // takes effect on the next lookup without rebuilding the resource manager.
            CultureInfo cultureInfo = CrossMultilingual.Current.CurrentCultureInfo;
            string translation = Resmgr.Value.GetString(Text, cultureInfo);

            // ResourceManager returns null for a missing key; an empty translation is passed
            // through unchanged.
            if (translation == null)
            {
                // Return the translation key with it, so we directly see this wasn't translated, but don't crash in release
                translation = "Resource::" + Text;
            }

            return translation;
        }

        // Textual index to switch the language at runtime
        static readonly Lazy<ResourceManager> Resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
        /// <summary>
        /// Resolves a key outside XAML with the same fallbacks as the markup: "" for a blank key,
        /// "Resource::" plus the key when no translation exists. The service provider is never
        /// read, so null is accepted.
        /// </summary>
        public static string Instant(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null) as string;
        }
    }
}
