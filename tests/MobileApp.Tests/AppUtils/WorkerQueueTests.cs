using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppUtils.Worker;
using Xunit;

namespace MobileApp.Tests.AppUtils
{
    public class WorkerQueueTests : IWorkerQueueCallback
    {
        /// <summary>
        /// Failures are read from the task each Enqueue returns, so the callback ignores them.
        /// </summary>
        void IWorkerQueueCallback.HandleException(Exception ex) { }

        [Fact]
        public async Task QueuedJobsRunOneAtATimeInOrder()
        {
            var queue = new WorkerQueue(this, true);
            var log = new List<string>();
            var running = 0;
            Func<string, Func<Task>> job = name => async () =>
            {
                // A second job running at the same time would lift the count to 2.
                Assert.Equal(1, System.Threading.Interlocked.Increment(ref running));
                log.Add(name + ">");
                await Task.Delay(20);
                log.Add("<" + name);
                System.Threading.Interlocked.Decrement(ref running);
            };

            // "b" carries the extra argument 1, yet the expected log keeps enqueue order.
            await Task.WhenAll(queue.Enqueue(job("a")), queue.Enqueue(job("b"), 1), queue.Enqueue(job("c")));

            Assert.Equal(new[] { "a>", "<a", "b>", "<b", "c>", "<c" }, log);
        }

        [Fact]
        public async Task AFailingJobHandsItsExceptionToItsCallerAndTheQueueGoesOn()
        {
            var queue = new WorkerQueue(this, false);
            // Task.Yield makes the job throw only after it has started running asynchronously.
            var failing = queue.Enqueue(async () => { await Task.Yield(); throw new InvalidOperationException("job failed"); });
            var ran = false;
            var next = queue.Enqueue(() => { ran = true; return Task.CompletedTask; });

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
            Assert.Equal("job failed", ex.Message);
            await next;
            Assert.True(ran);
        }
    }
}
