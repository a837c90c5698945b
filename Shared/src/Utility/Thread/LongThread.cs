// ReSharper disable RedundantUsingDirective, UnusedImport

using System.Threading;
using Shared.Debug;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Long lived thread. Use this if a thread should run forever (not for short lived threads to reduce overhead from thread recycling pools and so on.).
    /// </summary>
    public static class LongThread
    {
        private static int _threadCount = 0;
        private static readonly object ThreadCountLocker = new object();

        /// <summary>
        /// Starts a dedicated, non-pool thread. The count is only a running number for the logs and
        /// is never decreased.
        /// </summary>
        public static LongThreadHandle Run(ThreadStart func, string name)
        {
            int threadNo;
            lock (ThreadCountLocker)
            {
                // The lock keeps numbers unique when threads are started at the same time.
                threadNo = _threadCount += 1;
            }

            if (Log.IsTraceEnabled)
            {
                Log.Trace($"Starting thread {name} (count #{threadNo})");
            }

            var thread = new System.Threading.Thread(func)
                         {
                             Name = name
                         };

            thread.Start();

            if (Log.IsTraceEnabled)
            {
                Log.Trace($"Started thread {name} (count #{threadNo}, Id:{thread.ManagedThreadId})");
            }

            return new LongThreadHandle(thread);
        }
    }
}
