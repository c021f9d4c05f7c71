// Stand-in for the Plugin.Fingerprint package (not served), its Abstractions types only: the app's own
// MobileApp.NativeFeatures.IFingerprint (implemented by the phone) answers with them.
namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Unknown,
        Available,
        NoImplementation,
        NoApi,
        NoPermission,
        NoSensor,
        NoFingerprint,
        Denied
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        public string ErrorMessage { get; set; }
    }
}
