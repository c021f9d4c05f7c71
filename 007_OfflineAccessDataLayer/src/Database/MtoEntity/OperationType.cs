/*
 * Kinds of change to a record: Add 0, Update 1, Remove 2.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum OperationType
    {
        Add,
        Update,
        Remove
    }
}
