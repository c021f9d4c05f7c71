using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// Biometric sensor of the device and the device key that protects the offline password of a
    /// database for biometric login; implemented by the platform head.
    /// </summary>
    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);

        /// <summary>
        /// Translation key of the device's method: "Settings.Fingerprint.Description.FaceId",
        /// "Settings.Fingerprint.Description.TouchId" or "Settings.Fingerprint.Description.Fingerprint".
        /// </summary>
        string GetAuthMethodResourceKey();

        Task<FingerprintAuthenticationResult> Authenticate(string reason, bool allowAlternativeAuthentication = false);

        byte[] EncryptPassword(string databaseName, byte[] password);

        /// <summary>
        /// Null when the password cannot be decrypted.
        /// </summary>
        byte[] DecryptPassword(string databaseName, byte[] encrypted);

        void OpenSecuritySettings();

        void RequestPermission();
    }
}
