/*
 * Lets the owner of a worker queue receive the exceptions passed to it.
 */
using System;

namespace AppUtils.Worker
{
    public interface IWorkerQueueCallback
    {
        void HandleException(Exception ex);
    }
}
