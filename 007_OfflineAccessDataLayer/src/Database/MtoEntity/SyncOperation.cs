/*
 * Sync operations, each given an explicit code from None at 0 to UserDelete at 13, so the codes do
 * not depend on member order.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum SyncOperation
    {
        None = 0,
        Add = 1,
        Update = 2,
        UpdateIfTimestampNewer = 3,
        AddOrUpdate = 4,
        AddOrUpdateIfTimestampNewer = 5,
        Set = 6,
        Delete = 7,
        AddAsHistory = 8,
        TagAdd = 9,
        ForceUpdate = 10,
        UpdateThenCheckConflict = 11,
        DeleteThenCheckConflict = 12,
        UserDelete = 13
    }
}
