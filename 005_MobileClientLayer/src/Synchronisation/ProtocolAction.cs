/*
 * Change kinds in the synchronisation namespace: added, updated or deleted.
 */
namespace MobileClientLayer.Synchronisation
{
    public enum ProtocolAction
    {
        Added,
        Updated,
        Deleted
    }
}
