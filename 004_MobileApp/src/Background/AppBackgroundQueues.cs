using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppUtils.Worker;
using MobileApp.Logging;
using MobileApp.Session;
using MobileClientLayer.GlobalOperations.GlobalOfflineOperations;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace MobileApp.Background
{
    /// <summary>
    /// Keeps the global credential store (URL and login name per container and profile, which the
    /// platform's AutoFill reads) in step with the offline database. The jobs run one after another
    /// on a background queue; a failing job is logged.
    /// </summary>
    public class AppBackgroundQueues : IWorkerQueueCallback
    {
        private readonly WorkerQueue _credentialStoreQueue;

        public AppBackgroundQueues()
        {
            _credentialStoreQueue = new WorkerQueue(this, false);
        }

        /// <summary>
        /// Rebuilds the store entries of the session's profile from its offline containers. Null
        /// stands for the current session, looked up when the job runs.
        /// </summary>
        public void QueueSyncCredentialStore(AppSession session)
        {
            Queue(async () =>
            {
                var currentSession = session ?? AppSession.GetCurrentSession?.Invoke();
                if (currentSession == null)
                    return;

                var containers = await currentSession.DataAccess.Operations.ContainerOperations.GetContainerList(MtoContainerType.Container, new ContainerListFilter());
                var profileId = currentSession.DataAccess.UserProfile.ProfileId;
                GlobalOfflineStoreOperations.Instance.DeleteKeyStoreMetaDataByProfileId(profileId);
                GlobalOfflineStoreOperations.Instance.AddKeyStoreMetadata(containers.ToList(), profileId);
            });
        }

        public void QueueAddContainerToCredentialStore(MtoContainer container, Guid profileId)
        {
            Queue(() => Task.Run(() => GlobalOfflineStoreOperations.Instance.AddKeyStoreMetadata(new List<MtoContainer> { container }, profileId)));
        }

        public void QueueUpdateContainerToCredentialStore(MtoContainer container)
        {
            Queue(() => Task.Run(() => GlobalOfflineStoreOperations.Instance.UpdateKeyStoreValue(container)));
        }

        private void Queue(Func<Task> job)
        {
            _credentialStoreQueue.Enqueue(job).ContinueWith(task => HandleException(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void HandleException(Exception ex)
        {
            CrossLoggingService.Current.Error(ex, "Credential store update failed");
        }
    }
}
