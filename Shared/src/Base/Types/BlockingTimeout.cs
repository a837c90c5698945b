/*
 * Backoff wait that another thread can interrupt: Timeout blocks on the cancellation token's wait
 * handle for the current delay, then doubles the delay up to a cap. With the defaults, successive
 * waits last 1000, 2000, 4000, 8000, 16000 and then 16000 ms again. Cancel makes the pending or
 * next wait throw OperationCanceledException, and Reset brings the delay back to 1000 ms.
 */
using System;
using System.Threading;
using Shared.Debug;

namespace Shared.Base.Types
{
    internal class BlockingTimeout
    {
        private const int DefaultTimeout = 1000;
        private readonly int _maxTimeout;

        private CancellationTokenSource _timeoutCancellationTokenSource = new CancellationTokenSource();
        private int _currentTimeout = DefaultTimeout;

        public BlockingTimeout(int maxTimeout = DefaultTimeout * 16)
        {
            _maxTimeout = maxTimeout;
        }

        public void Cancel()
        {
            _timeoutCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Starts the timeout wait. Throws OperationalCanceledException is the timeout was cancelled.
        /// </summary>
        public void Timeout()
        {
            Log.Debug("Starting timeout");
            var waitRetryCancelled = _timeoutCancellationTokenSource.Token.WaitHandle. WaitOne(TimeSpan.FromMilliseconds(_currentTimeout));
            if (waitRetryCancelled)
            {
                Log.Debug("Timeout was cancelled!");
                // Reset 
                _timeoutCancellationTokenSource = new CancellationTokenSource();
                throw new OperationCanceledException();
            }

            _currentTimeout *= 2;
            if (_currentTimeout > _maxTimeout)
            {
                _currentTimeout = _maxTimeout;
            }

            Log.Debug($"Timeout increased to '{_currentTimeout}'");
        }

        public void Reset()
        {
            Log.Debug($"Timeout was reset to default value '{DefaultTimeout}'");
            _currentTimeout = DefaultTimeout;
        }
    }
}
