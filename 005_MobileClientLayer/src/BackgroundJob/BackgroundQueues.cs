/*
 * Funnels sync, logout and image-loading work into background worker queues, so callers get a Task
 * back instead of running the job inline. Sync-to-server, sync-from-server, full sync and logout
 * share SyncQueue, while image loads use their own queue. Each queued lambda looks up the task
 * object from DataAccess only when it runs. A delayed trigger can schedule a full sync with
 * default arguments, and failures of fire-and-forget full syncs are passed to
 * DataAccess.HandleException.
 */
using System;
using System.Threading.Tasks;
using AlleRo;
using AppUtils.Worker;
using MobileClientLayer.Session;
using MobileClientLayer.Synchronisation;
using OfflineAccessDataLayer;


namespace MobileClientLayer.BackgroundJob
{
    public class BackgroundQueues : IWorkerQueueCallback
    {

        private readonly DataAccess _dataAccess;

        private WorkerQueue SyncQueue { get; }
        private WorkerQueue LoadImageQueue { get; }
        private NamedWorkerQueues NamedWorkerQueues { get; }

        private DelayedThread DelayedSynchronizeQueue { get; }

        public BackgroundQueues(DataAccess dataAccess)
        {
            _dataAccess = dataAccess;

            SyncQueue = WorkerQueue(true);
            LoadImageQueue = WorkerQueue(true);

            NamedWorkerQueues = new NamedWorkerQueues(this);

            // When the delay elapses, queues a full sync with default FullSyncArgs through the
            // background path, so its faults are reported rather than returned to a caller.
            DelayedSynchronizeQueue = new DelayedThread(() => QueueFullSyncInBackground(new FullSyncArgs()));
        }

        public Task QueueSyncToServer()
        {
            return SyncQueue.Enqueue(() => Tasks.SyncToServerTask());
        }

        public Task QueueSyncFromServer(SyncFromServerArgs args = null)
        {
            if (args == null)
                args = new SyncFromServerArgs() { DistributeChanges = true };

            return SyncQueue.Enqueue(() => Tasks.SyncFromServerTask(args), 1);
        }

        public Task QueueFullSync(FullSyncArgs args)
        {
            return SyncQueue.Enqueue(() => Tasks.FullSyncTask(args), 1);
        }

        public void TriggerFullSyncInMs(int ms)
        {
            DelayedSynchronizeQueue.TriggerInMs(ms);
        }
        public void QueueFullSyncInBackground(FullSyncArgs args)
        {
            // The full sync task faults only when args.ThrowExceptions is set, and FullSyncTask
            // has then already passed the exception to DataAccess, so the same failure reaches
            // HandleException a second time; task.Exception here is the AggregateException
            // wrapper.
            QueueFullSync(args).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    HandleException(task.Exception);
                }
            });
        }
        public void QueueLogout()
        {
            SyncQueue.Enqueue(() => Tasks.LogoutTask());
        }

        public void HandleException(Exception ex)
        {
            _dataAccess.HandleException(ex);
        }

        public void QueueLoadImageTask(Func<Task> loadTask)
        {
            LoadImageQueue.Enqueue(loadTask, 1);
        }

        private WorkerQueue WorkerQueue(bool lazy)
        {
            return new WorkerQueue(this, lazy);
        }

        /// <summary>
        /// Read on every access, so each job uses whatever BackgroundTaskOperations DataAccess
        /// holds at the moment the lambda runs.
        /// </summary>
        private BackgroundTaskOperations Tasks => _dataAccess.BackgroundTaskOperations;
    }
}
