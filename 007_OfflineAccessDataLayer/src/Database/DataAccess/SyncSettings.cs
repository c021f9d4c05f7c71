namespace OfflineAccessDataLayer.Database.DataAccess
{
    /// <summary>Settings of the synchronised data that queries use.</summary>
    public class SyncSettings
    {
        /// <summary>Hours before the end of a validity from which data counts as expiring soon.</summary>
        public int ExpireReminder { get; set; }
    }
}
