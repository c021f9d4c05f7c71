/*
 * Expiry states: NeverExpires is 0 and so the default, and ExpiringBefore is 3.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum ValidState
    {
        NeverExpires = 0,
        ExpiresSoon,
        IsExpired,
        ExpiringBefore
    }
}
