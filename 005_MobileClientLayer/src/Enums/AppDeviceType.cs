/*
 * Device platforms with fixed numeric values: zero for iOS, one for Android.
 */
namespace MobileClientLayer.Enums
{
    public enum AppDeviceType
    {
        Ios = 0,
        Android = 1
    }
}
