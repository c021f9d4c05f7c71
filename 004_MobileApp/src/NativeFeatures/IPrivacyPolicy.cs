namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// Whether this build asks the user to accept the privacy policy; implemented by the platform
    /// head.
    /// </summary>
    public interface IPrivacyPolicy
    {
        bool RequirePrivacyPolicyAcceptance();
    }
}
