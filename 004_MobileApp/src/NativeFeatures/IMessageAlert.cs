namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// Short toast message; implemented by the platform head.
    /// </summary>
    public interface IMessageAlert
    {
        void ShortAlert(string text);
    }
}
