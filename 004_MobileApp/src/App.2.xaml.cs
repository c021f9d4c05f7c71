using DLToolkit.Forms.Controls;
using MobileApp.DataAccessLayerSecure;
using MobileApp.Helpers;
using MobileApp.Managers;
using MobileApp.View;
using MobileApp.View.Core;
using MobileApp.ViewModel;
using MobileClientApi;
using MobileClientLayer;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly:
    XamlCompilation(XamlCompilationOptions.Compile)]
[assembly: Xamarin.Forms.ExportFont("Lato-Light.ttf", Alias = "Lato-Light")]
[assembly: Xamarin.Forms.ExportFont("Lato-Bold.ttf", Alias = "Lato-Bold")]
[assembly: Xamarin.Forms.ExportFont("Lato-Regular.ttf", Alias = "Lato-Regular")]
[assembly: Xamarin.Forms.ExportFont("Lato-Black.ttf", Alias = "Lato-Black")]
namespace MobileApp
{
    public partial class App : Application
    {
        public App()
        {
            // The protection password is reset on every launch from IPAddressHelper.GetIP(), so it
            // follows whatever that call returns at startup.
            SecureQsProtector.Instance.Password = IPAddressHelper.GetIP();

            RemoteAccess.StaticData.Clio.ServerApiKey = "Localhost";

            InitializeComponent();

            // Unspecified makes the app follow the device's light or dark setting.
            App.Current.UserAppTheme = OSAppTheme.Unspecified;

        }
    }
}
