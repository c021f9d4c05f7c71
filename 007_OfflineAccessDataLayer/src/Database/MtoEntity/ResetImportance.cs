/*
 * Reset importance levels, from NotImportant at 0 to HighImportanceLevel at 3.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum ResetImportance
    {
        NotImportant = 0,
        LowImportanceLevel,
        MediumImportanceLevel,
        HighImportanceLevel
    }
}
