/*
 * Blocking queue between threads: Enqueue adds to a ConcurrentQueue and signals an auto-reset
 * event, and Dequeue waits on that event only when the queue is empty. Release and Dispose signal
 * the event without adding an item, so a blocked Dequeue wakes up.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Shared.Base.Stream
{
    public class MessageQueue<T> : IDisposable
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly AutoResetEvent _takeEvent = new AutoResetEvent(false);

        public int Count
        {
            get
            {
                return _queue.Count;
            }
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            _takeEvent.Set();
        }

        public T Dequeue()
        {
            if (_queue.IsEmpty)
            {
                _takeEvent.WaitOne();
            }
            else
            {
                // Clear a signal left by an Enqueue whose item is taken here without waiting.
                _takeEvent.Reset();
            }
            T item;
            // The TryDequeue result is not checked, so after a wake-up by Release on an empty
            // queue the returned item is default(T).
            _queue.TryDequeue(out item);

            return item;
        }

        public void Dispose()
        {
            Release();
        }

        public void Release()
        {
            _takeEvent.Set();
        }
    }
}
