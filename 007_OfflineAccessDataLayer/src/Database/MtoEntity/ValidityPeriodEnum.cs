namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>Whether a record belongs to the valid data or to the archive.</summary>
    public enum ValidityPeriodEnum
    {
        Valid,
        Archive
    }
}
