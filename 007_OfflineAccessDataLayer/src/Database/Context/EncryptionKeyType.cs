namespace OfflineAccessDataLayer.Database.Context
{
    /// <summary>
    /// The key kinds the EncryptionKeyType backfill after migration 20220705103252 tells apart by the public key
    /// (none: Legacy).
    /// </summary>
    internal enum EncryptionKeyType
    {
        YubiKey,
        OriginalKey,
        Legacy
    }
}
