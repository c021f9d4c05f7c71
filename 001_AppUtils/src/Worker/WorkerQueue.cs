using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppUtils.Worker
{
    /// <summary>
    /// Runs submitted jobs one at a time on a single background task, which is started on demand
    /// and ends when the queue is empty.
    /// </summary>
    public class WorkerQueue
    {
        public WorkerQueue(IWorkerQueueCallback callback, bool lazy)
        {
            this._lastExecTimeUtcByActionType = new Dictionary<int, DateTime>();
            this._jobQueue = new ConcurrentQueue<ConsumerJob>();
            this._callback = callback;
            this._lazy = lazy;
        }

        private readonly bool _lazy;
        private readonly ConcurrentQueue<ConsumerJob> _jobQueue;
        private readonly IWorkerQueueCallback _callback;
        private readonly object _checkCancelLock = new object();
        private Task _workerTask;
        private readonly Dictionary<int, DateTime> _lastExecTimeUtcByActionType;
        private bool _workerTaskRunning;

        /// <summary>
        ///     nur lazy-Objekte werden lazy ausgeführt! WorkerObjekte werden sowieso lazy ausgeführt
        /// </summary>
        public Task Enqueue(Func<Task> task, int actionType = 0)
        {
            var tcs = new TaskCompletionSource<object>();
            var job = new ConsumerJob()
            {
                QueuedTimeUtc = DateTime.UtcNow,
                ActionType = actionType,
                TaskCompletionSource = tcs,
                TaskToPerform = task
            };

            // Enqueue and the worker's empty check share this lock, so a job can never be added
            // after the worker has decided to stop but before it clears the running flag.
            lock (this._checkCancelLock)
            {
                this._jobQueue.Enqueue(job);
                // Only one worker task exists at a time; later calls just add to the queue it
                // drains.
                if (!this._workerTaskRunning)
                {
                    this._workerTaskRunning = true;
                    this._workerTask = Task.Run(async () =>
                    {
                        while (true)
                        {
                            //jobqueue synchronization
                            lock (this._checkCancelLock)
                            {
                                // The captured job variable is reused here; TryDequeue sets it to
                                // null when the queue is empty, which is the exit signal.
                                this._jobQueue.TryDequeue(out job);
                                if (job == null)
                                {
                                    this._workerTaskRunning = false;
                                    break;
                                }

                            }

                            // In lazy mode a job is skipped, and its task completed without
                            // running, only when the stored time for its action type is later than
                            // now.
                            if (this._lazy && _lastExecTimeUtcByActionType.ContainsKey(job.ActionType) && _lastExecTimeUtcByActionType[job.ActionType] > DateTime.UtcNow)
                            {
                                job.TaskCompletionSource.SetResult(null);
                                continue;
                            }

                            try
                            {
                                // The time is stored before the job runs, so a job that throws
                                // still counts as executed for its action type.
                                _lastExecTimeUtcByActionType[job.ActionType] = DateTime.UtcNow;
                                var currentTask = job.TaskToPerform();

                                // The job delegate may return a task that is not started yet
                                // (Created), and such a task would never finish unless started
                                // here.
                                if (currentTask.Status == TaskStatus.Created)
                                {
                                    //manche tasks wurden soweit ich weiss schon gestartet
                                    currentTask.Start();
                                }
                               
                                // Faults are passed to the caller's task with their inner
                                // exceptions, so the worker loop continues after a failing job.
                                await currentTask.ContinueWith(x =>
                                {
                                    if (x.IsFaulted && x.Exception != null)
                                    {
                                        job.TaskCompletionSource.SetException(x.Exception.InnerExceptions);
                                    }
                                    else
                                    {
                                        job.TaskCompletionSource.SetResult(null);
                                    }
                                }).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Exceptions thrown by the delegate itself or by Start land here;
                                // the caller's task is then never completed.
                                this._callback?.HandleException(ex);
                            }
                        }
                    });
                }
            }

            // The returned task completes when the job finishes or is skipped, not when it is
            // queued.
            return tcs.Task;
        }
    }
}
