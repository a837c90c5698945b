/*
 * Hands one asynchronous result from a callback to a waiting caller. CreateRequest returns the
 * callback; when it runs, it stores a copy of the result and signals the event. The caller either
 * blocks in WaitForResult or polls ResultCollected, then calls GetResult, which takes the stored
 * result and clears it. A lock guards _result between the callback thread and the reader.
 */
using System.Threading;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelRequestHandler<T> : IControlChannelRequestHandler<T>
    {
        private readonly object _requestLock = new object();
        /// <summary>
        /// An AutoResetEvent stays signalled until one wait consumes it, so a result that arrives
        /// before WaitForResult is called still releases it immediately.
        /// </summary>
        private readonly AutoResetEvent _waitForResult = new AutoResetEvent(false);
        private AsyncRequestResult<T> _result;

        public System.Action<AsyncRequestResult<T>> CreateRequest()
        {
            return CollectResult;
        }

        private void CollectResult(AsyncRequestResult<T> requestResult)
        {
            lock (_requestLock)
            {
                Log.Debug($"Collected result '{requestResult.Result}' with exception '{requestResult.Exception}'");
                _result = new AsyncRequestResult<T>(requestResult.Result, requestResult.Exception);
                _waitForResult.Set();
            }
        }

        /// <summary>
        /// Call only after a result has been collected; the stored result is cleared, so the next
        /// call needs a new CollectResult first.
        /// </summary>
        public T GetResult()
        {
            lock (_requestLock)
            {
                AsyncRequestResult<T> returnedResult = _result;
                _result = null;

                if (returnedResult.Exception != null)
                {
                    // Failures come back as the stored exception, rethrown on the caller's thread.
                    throw returnedResult.Exception;
                }

                return returnedResult.Result;
            }
        }

        public bool ResultCollected()
        {
            lock (_requestLock)
            {
                return _result != null;
            }
        }

        public void WaitForResult()
        {
            _waitForResult.WaitOne();
        }
    }
}
