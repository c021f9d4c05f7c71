namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// Folder shared with the app's extensions (iOS app group); implemented by the platform head.
    /// </summary>
    public interface IAppGroupFilePath
    {
        string GetAppGroupFilePath();
    }
}
