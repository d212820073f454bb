using System.Collections.Generic;
using Zenject;

namespace Fennelia.Utilities
{
    public interface IAsyncTaskProcessor
    {
        /// <summary>
        /// Completes on the main thread, at the processor's next tick.
        /// </summary>
        Async WaitForMainThread();
    }

    /// <summary>
    /// Queues the waits from any thread and completes, in Tick on the main thread, those queued
    /// before that tick began.
    /// </summary>
    public class MainThreadTaskProcessor : IAsyncTaskProcessor, ITickable
    {
        private List<Async> _queued = new List<Async>();
        private readonly object _lock = new object();

        public Async WaitForMainThread()
        {
            var async = new Async();
            lock (_lock)
            {
                _queued.Add(async);
            }

            return async;
        }

        public void Tick()
        {
            List<Async> due;
            lock (_lock)
            {
                due = _queued;
                _queued = new List<Async>();
            }

            foreach (var async in due)
            {
                async.Complete();
            }
        }
    }
}
