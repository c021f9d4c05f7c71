/*
 * Severity of a notification trigger: Info 0, Warning 1, Error 2.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoNotifyTriggerType
    {
        NotifyTriggerTypeInfo = 0,
        NotifyTriggerTypeWarning,
        NotifyTriggerTypeError
    }
}
