using System;
using System.Threading.Tasks;

namespace MobileClientLayer.Synchronisation
{
    /// <summary>
    /// Options that control how a full sync runs.
    /// </summary>
    public class FullSyncArgs
    {
        public bool ThrowExceptions;
        public bool IsManualSync;
        public bool SyncAllChanges;

        /// <summary>
        /// Function to check or decide on continuing the sync even if the server sync is switched off
        /// </summary>
        public Func<Task<bool>> ContinueIfSyncDisabledFunc;
    }
}
