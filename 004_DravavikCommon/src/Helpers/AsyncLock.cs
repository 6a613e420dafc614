using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dravavik.Common.Helpers
{
    /// <summary>
    /// Provides an async locking mechanism.
    /// </summary>
    public class AsyncLock
    {
        /// <summary>
        /// A count of one admits a single worker at a time. The lock is not reentrant, so a worker
        /// that calls Lock on the same instance waits forever.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Asynchronously executes the specified worker function while holding the async lock.
        /// </summary>
        /// <param name="worker">The worker function to execute.</param>
        public async Task Lock(Func<Task> worker)
        {
            // Waits without blocking a thread, so the caller's thread stays free while queued.
            await _semaphore.WaitAsync();
            try
            {
                await worker();
            }
            finally
            {
                // Released in finally, so a throwing worker still frees the lock for the next
                // caller.
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Asynchronously executes the specified worker function while holding the async lock.
        /// </summary>
        /// <param name="worker">The worker function to execute.</param>
        public async Task<T> Lock<T>(Func<Task<T>> worker)
        {
            await _semaphore.WaitAsync();
            try
            {
                return await worker();
            }
            finally
            {
                // Same release rule as the non-generic overload. The result is returned only after
                // the worker completes.
                _semaphore.Release();
            }
        }
    }
}
