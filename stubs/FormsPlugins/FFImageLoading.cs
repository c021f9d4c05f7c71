// Stand-in for the Xamarin.FFImageLoading.Forms and Xamarin.FFImageLoading.Svg.Forms packages (not served): image
// views whose Source may be "resource://Name" (XAML attribute, C# string, style setter), which loads the embedded
// resource Name from the loaded assembly that holds it, and SvgImageSource for embedded resources and files.
// The XmlnsDefinitions let the app's XAML (clr-namespace:...;assembly=FFImageLoading.Svg.Forms / FFImageLoading.Forms)
// find these types in this assembly.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

[assembly: XmlnsDefinition("clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms", "FFImageLoading.Forms")]
[assembly: XmlnsDefinition("clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms", "FFImageLoading.Svg.Forms")]

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
            coerceValue: (b, v) => ResourceImageSourceConverter.Resolve(v));

        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);
        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);

        /// <summary>A "resource://Name" string or image source naming an embedded resource becomes an SvgImageSource for it.</summary>
        [TypeConverter(typeof(ResourceImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }

        public int RetryCount
        {
            get => (int)GetValue(RetryCountProperty);
            set => SetValue(RetryCountProperty, value);
        }

        /// <summary>Milliseconds between retries.</summary>
        public int RetryDelay
        {
            get => (int)GetValue(RetryDelayProperty);
            set => SetValue(RetryDelayProperty, value);
        }
    }

    /// <summary>Converts "resource://Name" into an SvgImageSource for the embedded resource; other text as Xamarin.Forms does.</summary>
    public class ResourceImageSourceConverter : TypeConverter
    {
        private const string Scheme = "resource://";

        public override object ConvertFromInvariantString(string value) => Resolve(value);

        internal static object Resolve(object value)
        {
            // A C# string or style value reaches the property through ImageSource's implicit conversion, which
            // makes a UriImageSource of a "resource://" text.
            var text = value as string ?? (value as UriImageSource)?.Uri?.OriginalString ?? (value as FileImageSource)?.File;
            if (text != null && text.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                return SvgImageSource.FromResource(text.Substring(Scheme.Length));
            return value is string s ? new ImageSourceConverter().ConvertFromInvariantString(s) : value;
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }

    /// <summary>An image read from an embedded resource or a file; Name says which.</summary>
    public class SvgImageSource : StreamImageSource
    {
        /// <summary>The embedded resource name or the file path.</summary>
        public string Name { get; }

        private SvgImageSource(string name, Func<Stream> open)
        {
            Name = name;
            Stream = token => Task.FromResult(open());
        }

        /// <summary>Loads the embedded resource of that name from whichever loaded assembly holds it (null stream if none does).</summary>
        public static SvgImageSource FromResource(string resourceName) => new SvgImageSource(resourceName, () =>
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            return assembly?.GetManifestResourceStream(resourceName);
        });

        public new static SvgImageSource FromFile(string path) => new SvgImageSource(path, () => File.OpenRead(path));

        public override string ToString() => Name;
    }
}
