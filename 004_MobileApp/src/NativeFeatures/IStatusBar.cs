namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// The device's status bar; implemented by the platform head.
    /// </summary>
    public interface IStatusBar
    {
        void HideStatusBar();
    }
}
