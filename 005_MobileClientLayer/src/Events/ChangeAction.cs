/*
 * Kind of change reported for an item: updated or deleted.
 */
namespace MobileClientLayer.Events
{
    public enum ChangeAction
    {
        Updated,
        Deleted,
    }
}
