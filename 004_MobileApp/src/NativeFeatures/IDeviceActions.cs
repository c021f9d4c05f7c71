namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// Android device settings for the autofill and accessibility services; implemented by the
    /// platform head.
    /// </summary>
    public interface IDeviceActions
    {
        bool CheckIfDeviceSupportsAutofill();
        bool CheckIfAutofillRunning();
        bool CheckIfAccessibilityRunning();
        bool CanDrawOverApps();
        void OpenAutofillSettings();
        void OpenAccessibilitySettings();
        void OpenDrawOverAppSetting();
        string GetApplicationName(string packageName);
    }
}
