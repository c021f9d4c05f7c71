using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace MobileApp.Resources.Images
{
    /// <summary>
    /// The embedded SVG images that XAML binds through x:Static. They are image sources rather than
    /// "resource://" strings, because a string given through x:Static reaches an ImageSource property
    /// through ImageSource's implicit conversion, which makes a UriImageSource of it.
    /// </summary>
    public static class ImageResource
    {
        private const string Prefix = "MobileApp.Resources.Images.Svg.";

        public static ImageSource ImageAddLightBlueSvg => SvgImageSource.FromResource(Prefix + "ImageAdd.LightBlue.svg");
        public static ImageSource ImageDatabaseLinkSvg => SvgImageSource.FromResource(Prefix + "ImageDatabaseLink.svg");
        public static ImageSource ImageArrowLeft => SvgImageSource.FromResource(Prefix + "ImageArrowLeft.svg");
        public static ImageSource ImageQrCodeMonitor => SvgImageSource.FromResource(Prefix + "ImageQrCodeMonitor.svg");
    }
}
