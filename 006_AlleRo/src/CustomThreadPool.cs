using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlleRo
{
    /// <summary>
    /// Provides out of the box support for custom thread count and priority.
    /// </summary>
    public class CustomThreadPool
    {
        private readonly BlockingCollection<Action> _queuedTasks;

        public CustomThreadPool(int maxThreadCount, ThreadPriority priority)
        {
            // The bag is only local. Each worker is a background thread that never exits, so the
            // workers do not keep the process alive.
            var threads = new ConcurrentBag<WorkerThread>();
            _queuedTasks = new BlockingCollection<Action>(new ConcurrentQueue<Action>());
            // A count of zero or less starts no workers, and QueueWork with data then never
            // returns.
            for (int i = 0; i < maxThreadCount; i++)
            {
                threads.Add(new WorkerThread(_queuedTasks, priority));
            }
        }

        /// <summary>
        /// Works on each item of the list async, until all tasks are processed.
        /// </summary>
        /// <param name="dataList">List of datas, one worker action will be called for each element.</param>
        /// <param name="action">Action(work) that should be performed on each element in the dataList</param>
        /// <typeparam name="T">Generic type of the items in the data list</typeparam>
        public void QueueWork<T>(List<T> dataList, Action<T> action)
        {
            // A null or empty list returns at once without queueing anything.
            if (dataList == null || dataList.Any() == false)
            {
                return;
            }

            // One count per item. Wait returns once every item's action has finished, whether it
            // threw or not.
            var countDownEventHandler = new CountdownEvent(dataList.Count);

            foreach (var data in dataList)
            {
                Queue(() => { action(data); }, countDownEventHandler); //verbreitere scope auf data variable, ansonsten überladungsproblematik aufgrund anonymer func
            }

            // The caller blocks until the whole list is done. Exceptions from action never reach
            // it.
            countDownEventHandler.Wait();
        }

        private void Queue(Action action, CountdownEvent countDownEvent)
        {
            _queuedTasks.Add(()=>
            {
                try
                {
                    action();
                }
                finally
                {
                    // Signalling in finally lets the count reach zero even when action throws.
                    countDownEvent.Signal();
                }
            });
        }

        private class WorkerThread
        {
            private readonly BlockingCollection<Action> _queuedTasks;
            private readonly Thread _thread;

            public WorkerThread(BlockingCollection<Action> queuedTasks, ThreadPriority priority)
            {
                _queuedTasks = queuedTasks;
                _thread = new Thread(WorkerLoop);
                _thread.Priority = priority;
                _thread.IsBackground = true;
                _thread.Start();
            }

            private void WorkerLoop()
            {
                while (true)
                {
                    // Take blocks while the queue is empty.
                    var nextAction = _queuedTasks.Take();
                    try
                    {
                        nextAction();
                    }
                    catch (Exception)
                    {
                        //wir müssen die exception hier fangen, ansonsten wird der thread in den abortetten zustand
                        //versetzt und danach steht der hilfsthread nicht mehr zur verfügung. also saugt der thread die
                        //excpetion und werkelt einfach weiter
                    }
                }
            }
        }
    }
}
