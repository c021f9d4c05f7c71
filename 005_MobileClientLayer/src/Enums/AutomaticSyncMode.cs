/*
 * Automatic sync setting with explicit values: off, Wi-Fi only, or any connection.
 */
namespace MobileClientLayer.Enums
{
    public enum AutomaticSyncMode
    {
        Disabled = 0,
        OnlyWiFi = 1,
        EveryConnection = 2
    }
}
