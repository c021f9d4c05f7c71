/*
 * FullSyncTask asks ShouldExecuteSync first, then brackets the run with SyncStarted and
 * SyncFinished.
 */
using System.Threading.Tasks;

namespace MobileClientLayer.Callbacks
{
    public interface ISyncCallback
    {
        bool ShouldExecuteSync(bool isManualSync);
        Task SyncStarted();
        Task SyncFinished();
    }
}
