/*
 * Owns one BusinessLogic and runs it on a long-lived named thread, sharing its disposal between
 * that thread and Dispose through a lock. StartBusinessLogic routes OpenSSL shim logging into the
 * log and starts the thread, which calls Start and disposes the logic once Start returns.
 * ShutdownBusinessLogic asks the logic to stop, and WaitForBusinessLogicThread blocks until the
 * thread ends. StartBusinessLogic must run before WaitForBusinessLogicThread, because the thread
 * handle is null until then.
 */
using System;
using System.Threading;
using Shared.Client.Logic;
using Shared.Debug;
using Shared.Openssl;
using Shared.Utility.Thread;

namespace Shared.Client.App
{
    public class ApplicationContext : IDisposable
    {
        private BusinessLogic _businessLogic;
        private LongThreadHandle _businessLogicThread;
        private readonly object _disposeLock = new object();

        protected ApplicationContext(LogicFactory logicFactory, bool waitForReady = true, bool isPlap = false) : this(logicFactory.CreateBusinessLogic(waitForReady, isPlap))
        {
        }

        private ApplicationContext(BusinessLogic businessLogic)
        {
            _businessLogic = businessLogic;
        }

        public virtual void Dispose()
        {
            lock (_disposeLock)
            {
                if (_businessLogic == null) return;
                _businessLogic.Shutdown();
                // Dispose disposes the logic itself only when no thread was started. Once a thread
                // exists, the thread disposes the logic after Start returns; if the thread has
                // already finished, the field is null and the early return above is taken.
                if (_businessLogicThread == null) _businessLogic.Dispose();
                _businessLogic = null;
            }
        }

        protected void ShutdownBusinessLogic()
        {
            Log.Debug("Shutdown business logic");
            _businessLogic?.Shutdown();
        }

        protected void StartBusinessLogic()
        {
            Log.Info("Running as user '" + System.Environment.UserName + "'.");
            SetShimLogging();
            // The logic is captured in a local so the thread keeps its reference even after
            // Dispose clears the field.
            BusinessLogic logic = _businessLogic;
            _businessLogicThread = LongThread.Run(() =>
            {
                logic.Start();
                lock (_disposeLock)
                {
                    _businessLogic = null;
                    logic.Dispose();
                }
                Log.Debug("BusinessLogic Thread ended");
            }, "Business Logic");
        }

        private static readonly OpenSslWrapper.LogCallback LogCallback = LogFunction;

        private static void SetShimLogging()
        {
            OpenSslWrapper.ShimLogLevel level = Log.Level < LogLevel.Debug ? OpenSslWrapper.ShimLogLevel.Info : OpenSslWrapper.ShimLogLevel.Debug;
            OpenSslWrapper.set_log_callback(LogCallback, level);
        }
        
        private static void LogFunction(string text)
        {
            Log.Debug("SHIM: '" + text + "'");
        }
        
        protected void WaitForBusinessLogicThread()
        {
            Log.Debug("Waiting for logic thread to end");
            _businessLogicThread.Wait();
            Log.Debug("Logic thread ended");
        }
    }
}
