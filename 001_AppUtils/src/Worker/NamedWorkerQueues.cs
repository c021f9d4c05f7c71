/*
 * Holds a name-to-queue dictionary, a lock object and one shared exception callback. The private
 * factory passes that callback and a lazy flag to every WorkerQueue it creates.
 */
using System.Collections.Generic;

namespace AppUtils.Worker
{
    public class NamedWorkerQueues
    {
        private readonly object _namedQueueLock = new object();
        public NamedWorkerQueues(IWorkerQueueCallback callback)
        {
            this._namedQueues = new Dictionary<string, WorkerQueue>();
            this._callback = callback;
        }

        

        private Dictionary<string, WorkerQueue> _namedQueues { get; }
        private IWorkerQueueCallback _callback { get; }


        private WorkerQueue WorkerQueue(bool lazy)
        {
            return new WorkerQueue(this._callback, lazy);
        }
    }
}
