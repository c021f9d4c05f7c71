/*
 * Sets up the application at start-up. It fetches a random protection password from platform
 * secure storage, or creates and stores one, and hands it to SecureQsProtector before the
 * components are loaded. It then lets the app follow the device theme.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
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
            // The protection password is a random value created once and kept in secure storage,
            // so it stays the same across launches.
            SecureQsProtector.Instance.Password = GetProtectionPassword();

            RemoteAccess.StaticData.Clio.ServerApiKey = "Localhost";

            InitializeComponent();

            // Unspecified makes the app follow the device's light or dark setting.
            App.Current.UserAppTheme = OSAppTheme.Unspecified;

        }

        private static string GetProtectionPassword()
        {
            const string storageName = "SecureQsProtectorPassword";
            // Task.Run moves the async storage calls off the calling thread, and GetResult blocks
            // the constructor until the password is known. A failure in reading or writing storage
            // is rethrown here and stops App from being constructed.
            return Task.Run(async () =>
            {
                var stored = await SecureStorage.GetAsync(storageName);
                // An empty stored value counts as missing, so a new password is generated and
                // overwrites it.
                if (!string.IsNullOrEmpty(stored))
                    return stored;
                var bytes = new byte[32];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(bytes);
                // 32 random bytes give a 44-character Base64 string: 11 groups of four characters,
                // the last ending in one '=' pad.
                var created = Convert.ToBase64String(bytes);
                await SecureStorage.SetAsync(storageName, created);
                return created;
            }).GetAwaiter().GetResult();
        }
    }
}
