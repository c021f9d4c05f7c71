using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlleRo
{
    /// <summary>
    /// Lässt asynchrone Arbeiten nacheinander laufen, immer nur eine zur Zeit.
    /// </summary>
    public class SemaphoreLocker
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task LockAsync(Func<Task> worker)
        {
            await _semaphore.WaitAsync();
            try
            {
                await worker();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
