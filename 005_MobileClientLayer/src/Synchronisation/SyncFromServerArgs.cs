/*
 * Plain data holder bundling a to-server sync result, an offline database password and two boolean
 * flags.
 */
namespace MobileClientLayer.Synchronisation
{
    public class SyncFromServerArgs
    {
        public InternalSyncToServerResult SyncToServerResult;
        public string PasswordForOfflineDb;
        public bool DistributeChanges;
        public bool SyncAllChanges;
    }
}
