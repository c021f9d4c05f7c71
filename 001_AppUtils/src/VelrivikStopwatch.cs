/*
 * Disposable type that takes a task name and offers calls to mark a job started and done, ending
 * through Dispose.
 */
using System;

namespace AppUtils
{
    public class VelrivikStopwatch : IDisposable
    {
        public VelrivikStopwatch(string taskName, bool remoteConsole = false)
        {
        }


        public void JobStarted(string taskName)
        {
        }

        public void JobDone()
        {
        }

        public void Dispose()
        {
        }

        private void WriteLine(string s)
        {
        }

    }
}
