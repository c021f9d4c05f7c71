namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>A container together with the result of its credential check (not held in the offline store).</summary>
    public class MtoContainerCredential
    {
        public CredentialCheckResult MtoCredentialCheckResult { get; set; }
    }

    /// <summary>A data item with its lock (not held in the offline store).</summary>
    public class MtoItem
    {
        public object ItemLockInfo { get; set; }
    }
}
