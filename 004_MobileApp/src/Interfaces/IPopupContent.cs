namespace MobileApp.Interfaces
{
    /// <summary>
    /// Content of a popup that closes itself through its own cancel path, so whoever waits for its
    /// answer gets one.
    /// </summary>
    public interface IPopupContent
    {
        void ForceClose();
    }
}
