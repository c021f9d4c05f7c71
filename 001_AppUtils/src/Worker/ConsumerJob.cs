/*
 * Bundles a queued asynchronous job with its queue time, its action type and a completion source
 * for awaiting it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace AppUtils.Worker
{

    public class ConsumerJob
    {
        public DateTime QueuedTimeUtc;
        public int ActionType;
        public TaskCompletionSource<object> TaskCompletionSource;

        public Func<Task> TaskToPerform;
    }
}
