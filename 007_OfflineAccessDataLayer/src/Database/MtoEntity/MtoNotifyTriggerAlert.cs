using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>An alert a notify trigger raised (not held in the offline store).</summary>
    public class MtoNotifyTriggerAlert
    {
        public NotifyTriggerReasons TriggerReason { get; set; }
        public MtoNotifyTriggerType TriggerType { get; set; }
        public MtoEntityObjectType DataType { get; set; }
        public bool Read { get; set; }
    }
}
