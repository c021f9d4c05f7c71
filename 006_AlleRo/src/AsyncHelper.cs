/*
 * Runs work off the calling thread and runs follow-up code on a UI scheduler, limits how long a
 * task is waited for, and runs work synchronously by blocking on the thread pool. LoadFuncAsync,
 * ExecuteFuncAsync and ExecuteOnUiThread run their follow-up code on the shared UiScheduler. That
 * scheduler is either set once or taken from the caller's synchronization context. Exceptions from
 * the background work end up in the returned task, and RunSync rethrows them straight to its
 * caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlleRo
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Stays null until it is set; until then the getter derives a scheduler again on each
        /// read.
        /// </summary>
        private static TaskScheduler _uiScheduler;

        public static TaskScheduler UiScheduler
        {
            // When unset, this is evaluated on the calling thread and throws
            // InvalidOperationException if that thread has no synchronization context, so
            // worker-thread callers need the setter used first.
            get { return _uiScheduler ?? TaskScheduler.FromCurrentSynchronizationContext(); }
            set { _uiScheduler = value; }
        }

        /// <summary>
        /// The scheduler is picked on the calling thread at call time. The token only reaches
        /// Task.Run, so it can keep method from starting but cannot stop it once it runs.
        /// </summary>
        public static Task<T> LoadFuncAsync<T>(Func<T> method, Action continueWithAction = null, CancellationToken? cancellationToken = null, TaskScheduler scheduler = null)
        {
            return Task.Run(method, cancellationToken ?? CancellationToken.None).ContinueWith(t =>
            {
                // Rethrows a failure of method without AggregateException wrapping, so the
                // returned task faults with that exception before t.Result is read.
                t.GetAwaiter().GetResult();
                continueWithAction?.Invoke(); //execute this task only if task has been loaded without exception
                return t.Result;
            }, scheduler ?? UiScheduler);
        }

        /// <summary>
        /// Same flow as LoadFuncAsync, for work that returns nothing.
        /// </summary>
        public static Task ExecuteFuncAsync(Action method, Action continueWithAction = null, CancellationToken? cancellationToken = null, TaskScheduler scheduler = null)
        {
            return Task.Run(method, cancellationToken ?? CancellationToken.None).ContinueWith(t =>
            {
                t.GetAwaiter().GetResult();
                continueWithAction?.Invoke(); //execute this task only if task has been loaded without exception
            }, scheduler ?? UiScheduler);
        }

        public static Task ExecuteOnUiThread(Action method)
        {
            // A cold task started directly on UiScheduler, so method itself runs there and the
            // returned task completes when method has run.
            var task = new Task(method);
            task.Start(UiScheduler);
            return task;
        }

        private static async Task TaskWithMaxWaitingTimeWithSpecificAction(Task task, int maxWaitingTime, Action<Task> delayTimeReachedBeforeTaskFinished)
        {
            // Only the delay continuation sets this, and it is read once, after the first of the
            // two tasks has finished.
            bool delayTimeReached = false;

            // Whichever finishes first ends the wait. A task that faults first throws its fault
            // here, as on the -1 path, and the task keeps running after a timeout.
            await await Task.WhenAny(Task.WhenAll(task), Task.Delay(maxWaitingTime).ContinueWith(t =>
            {
                delayTimeReached = true;
            }));

            // On a timeout the callback receives the original task, which may still be running.
            if (delayTimeReached)
            {
                delayTimeReachedBeforeTaskFinished.Invoke(task);
            }
        }

        public static Task TaskWithMaxWaitingTime(Task task, int maxWaitingTime)
        {
            // -1 means no limit and returns the task itself; any other value is a Task.Delay time
            // in milliseconds, so 5000 stops waiting after five seconds.
            if (maxWaitingTime == -1)
                return task;

            return TaskWithMaxWaitingTimeWithSpecificAction(task, maxWaitingTime, t => t.Dispose());
        }

        /// <summary>
        /// Uses TaskScheduler.Default, so RunSync work always starts on the thread pool, whatever
        /// scheduler the caller is currently using.
        /// </summary>
        private static readonly TaskFactory _myTaskFactory = new
               TaskFactory(CancellationToken.None,
               TaskCreationOptions.None,
               TaskContinuationOptions.None,
               TaskScheduler.Default);

        /// <summary>
        /// Blocks the caller until method finishes, and rethrows its exception unwrapped.
        /// </summary>
        public static void RunSync(Action method)
        {
            _myTaskFactory
               .StartNew(method)
               .GetAwaiter()
               .GetResult();
        }

        /// <summary>
        /// Unwrap makes the wait cover the Task that func returns. Because func starts on a pool
        /// thread, its awaits do not resume on the blocked caller's synchronization context.
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            _myTaskFactory
               .StartNew(func)
               .Unwrap()
               .GetAwaiter()
               .GetResult();
        }
    }
}
