/*
 * Runs delegates on the thread that called Initialize. If the caller is already on that thread,
 * the delegate runs inline; otherwise it is queued through a task factory bound to that thread's
 * synchronization context. Initialize must run first, since every other method reads the state it
 * sets.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileApp.Threading
{
    public static class UiThread
    {
        private static TaskScheduler _uiScheduler;

        private static TaskFactory _uiTaskFactory;
        private static int _uiThreadId;

        public static void Initialize()
        {
            _uiThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context, so Initialize belongs on the UI thread.
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _uiTaskFactory = new TaskFactory(_uiScheduler);
        }

        public static async Task ExecuteAsyncOnUi(Func<Task> asyncAction)
        {
            if (IsOnUiThread())
            {
                await asyncAction.Invoke();
            }
            else
            {
                // StartNew on a Func<Task> yields Task<Task>, and Unwrap makes the await wait for
                // the inner async work to finish, not just for it to start.
                await _uiTaskFactory.StartNew(asyncAction).Unwrap();
            }
        }

        public static async Task ExecuteOnUi(Action action)
        {
            if (IsOnUiThread())
            {
                // Runs synchronously here, so the returned task has already completed by the time
                // the caller gets it.
                action.Invoke();
            }
            else
            {
                await _uiTaskFactory.StartNew(action);
            }
        }

        public static async Task<T> ExecuteAsyncOnUi<T>(Func<Task<T>> asyncFunc)
        {
            if (IsOnUiThread())
            {
                return await asyncFunc.Invoke();
            }
            return await _uiTaskFactory.StartNew(asyncFunc).Unwrap();
        }

        public static async Task<T> ExecuteOnUi<T>(Func<T> func)
        {
            if (IsOnUiThread())
            {
                return func.Invoke();
            }
            return await _uiTaskFactory.StartNew(func);
        }

        private static bool IsOnUiThread()
        {
            return System.Threading.Thread.CurrentThread.ManagedThreadId == _uiThreadId;
        }
    }
}
