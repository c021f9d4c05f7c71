// The phone's implementations of the app's platform interfaces (what the Android head registers with
// DependencyService) and of the device calls the app makes; part of the phone host stand-in. Boot starts the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using MobileApp.NativeFeatures;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using IFingerprint = MobileApp.NativeFeatures.IFingerprint;

namespace PhoneHost
{
    public static class PhoneApp
    {
        /// <summary>Switches the phone on with the app installed and starts it (as the launcher icon does).</summary>
        public static Phone Boot(string dataFolder, PhoneOptions options = null, TextWriter output = null) =>
            Phone.Boot(dataFolder, () => new MobileApp.App(), phone =>
            {
                DeviceHost.Current = new PhoneDevice(phone);
                DependencyService.Register<IStatusBar, StatusBar>();
                DependencyService.Register<IAppGroupFilePath, AppGroupFilePath>();
                DependencyService.Register<IFingerprint, FingerprintSensor>();
                DependencyService.Register<IMessageAlert, MessageAlert>();
                DependencyService.Register<IDeviceActions, DeviceActions>();
                DependencyService.Register<IHttpMessageHandlerFactory, HttpMessageHandlerFactory>();
                DependencyService.Register<IPrivacyPolicy, PrivacyPolicy>();
            }, options, output);
    }

    /// <summary>The device calls of Xamarin.Essentials: version, platform, network, launcher and clipboard.</summary>
    internal sealed class PhoneDevice : IDeviceHost
    {
        private readonly Phone _phone;

        public PhoneDevice(Phone phone) => _phone = phone;

        public string AppVersionString => typeof(MobileApp.App).Assembly.GetName().Version.ToString(3);

        public DevicePlatform Platform => DevicePlatform.Android;

        public IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Enum.TryParse(_phone.Options.Network, true, out ConnectionProfile profile) ? new[] { profile } : Array.Empty<ConnectionProfile>();

        public Task OpenAsync(Uri uri)
        {
            _phone.Opened(uri.ToString());
            return Task.CompletedTask;
        }

        public Task SetClipboardTextAsync(string text)
        {
            _phone.ClipboardText = text;
            _phone.Print("(clipboard) " + (text?.Length ?? 0) + " characters copied");
            return Task.CompletedTask;
        }
    }

    /// <summary>The status bar: there is none to hide on this screen.</summary>
    internal sealed class StatusBar : IStatusBar
    {
        public void HideStatusBar()
        {
        }
    }

    /// <summary>The folder the app shares with its extensions: the phone's data folder.</summary>
    internal sealed class AppGroupFilePath : IAppGroupFilePath
    {
        public string GetAppGroupFilePath() => Phone.Current.DataFolder;
    }

    /// <summary>
    /// A fingerprint sensor that accepts every finger, refuses every finger or is absent (phone setting
    /// --fingerprint). Passwords for biometric login are sealed with a device key kept in the data folder.
    /// </summary>
    internal sealed class FingerprintSensor : IFingerprint
    {
        private static Phone Phone => Phone.Current;

        private static bool Present => Phone.Options.Fingerprint != "absent";

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Present ? FingerprintAvailability.Available : FingerprintAvailability.NoSensor);

        public string GetAuthMethodResourceKey() => "Settings.Fingerprint.Description.Fingerprint";

        public Task<FingerprintAuthenticationResult> Authenticate(string reason, bool allowAlternativeAuthentication = false)
        {
            Phone.Print("(fingerprint sensor) " + reason);
            var status = !Present ? FingerprintAuthenticationResultStatus.NotAvailable
                : Phone.Options.Fingerprint == "refuse" ? FingerprintAuthenticationResultStatus.Failed
                : FingerprintAuthenticationResultStatus.Succeeded;
            return Task.FromResult(new FingerprintAuthenticationResult { Status = status, ErrorMessage = status == FingerprintAuthenticationResultStatus.Succeeded ? null : "Fingerprint not recognised" });
        }

        public byte[] EncryptPassword(string databaseName, byte[] password)
        {
            var nonce = RandomNumberGenerator.GetBytes(12);
            var sealedData = new byte[password.Length];
            var tag = new byte[16];
            using (var aes = new AesGcm(DeviceKey(), 16))
                aes.Encrypt(nonce, password, sealedData, tag, Encoding.UTF8.GetBytes(databaseName ?? ""));
            return Concat(nonce, tag, sealedData);
        }

        public byte[] DecryptPassword(string databaseName, byte[] encrypted)
        {
            if (encrypted == null || encrypted.Length < 28)
                return null;
            var password = new byte[encrypted.Length - 28];
            try
            {
                using (var aes = new AesGcm(DeviceKey(), 16))
                    aes.Decrypt(encrypted.AsSpan(0, 12), encrypted.AsSpan(28), encrypted.AsSpan(12, 16), password, Encoding.UTF8.GetBytes(databaseName ?? ""));
                return password;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public void OpenSecuritySettings() => Phone.Print("(opens the device's security settings)");

        /// <summary>The biometric permission is granted at install time on this Android version.</summary>
        public void RequestPermission()
        {
        }

        private static byte[] DeviceKey()
        {
            var file = Path.Combine(Phone.DataFolder, ".device-key");
            if (!File.Exists(file))
                File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
            return File.ReadAllBytes(file);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var result = new List<byte>();
            foreach (var part in parts)
                result.AddRange(part);
            return result.ToArray();
        }
    }

    /// <summary>A toast: printed, and kept for a look later.</summary>
    internal sealed class MessageAlert : IMessageAlert
    {
        public void ShortAlert(string text) => Phone.Current.Toast(text);
    }

    /// <summary>The device settings the app reports and opens (phone settings --autofill, --accessibility, --drawoverapps).</summary>
    internal sealed class DeviceActions : IDeviceActions
    {
        private static Phone Phone => Phone.Current;

        public bool CheckIfDeviceSupportsAutofill() => true;

        public bool CheckIfAutofillRunning() => Phone.Options.AutofillRunning;

        public bool CheckIfAccessibilityRunning() => Phone.Options.AccessibilityRunning;

        public bool CanDrawOverApps() => Phone.Options.CanDrawOverApps;

        public void OpenAutofillSettings() => Phone.Opened("settings:autofill");

        public void OpenAccessibilitySettings() => Phone.Opened("settings:accessibility");

        public void OpenDrawOverAppSetting() => Phone.Opened("settings:draw-over-apps");

        public string GetApplicationName(string packageName) => packageName;
    }

    /// <summary>The platform's HTTP stack: a server certificate that does not validate is put to the app's question.</summary>
    internal sealed class HttpMessageHandlerFactory : IHttpMessageHandlerFactory
    {
        public HttpMessageHandler CreateHttpMessageHandler(Func<X509Certificate2, bool> shouldAcceptInvalidCert) => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || shouldAcceptInvalidCert(certificate)
        };
    }

    /// <summary>This build asks the user to accept the privacy policy.</summary>
    internal sealed class PrivacyPolicy : IPrivacyPolicy
    {
        public bool RequirePrivacyPolicyAcceptance() => true;
    }
}
