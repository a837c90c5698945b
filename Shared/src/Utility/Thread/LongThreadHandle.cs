// ReSharper disable RedundantUsingDirective, UnusedImport

using Shared.Debug;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Wraps a started thread so a caller can block until it ends.
    /// </summary>
    public class LongThreadHandle
    {
        private readonly System.Threading.Thread _thread;

        public LongThreadHandle(System.Threading.Thread thread)
        {
            _thread = thread;
        }

        public void Wait()
        {
            Log.Trace($"Waiting for thread #{_thread.ManagedThreadId} ...");
            // Join blocks without a timeout, so Wait returns only after the thread's delegate has
            // finished.
            _thread.Join();
            Log.Trace($"Waiting for thread #{_thread.ManagedThreadId} DONE...");
        }
    }
}
