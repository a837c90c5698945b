/*
 * Builds on ConfiguratorJsonRpcService for use without a UI. It overrides logout to ask
 * ServiceUiHandler for a logout, status to read the handler's current connection status and last
 * errors, and error notifications to log them.
 */
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Headless
{
    internal class HeadlessJsonRpcService : ConfiguratorJsonRpcService
    {
        private readonly ServiceUiHandler _serviceUiHandler;

        public HeadlessJsonRpcService(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler) 
            : base(configureParser, serviceUiHandler)
        {
            _serviceUiHandler = serviceUiHandler;
        }

        protected override void Logout()
        {
            // RequestLogout does nothing when the connection is idle or already disconnecting.
            _serviceUiHandler.RequestLogout();
        }

        /// <summary>
        /// Builds a new reply on each call, so status and errors reflect the handler's state at
        /// that moment.
        /// </summary>
        public override StatusContract get_status()
        {
            Log.Info("Received status request");
            return new StatusContract
            {
                Status = _serviceUiHandler.GetConnectionStatus(),
                Errors = _serviceUiHandler.GetLastErrors()
            };
        }

        public override void on_error(long code, string message)
        {
            // Only logs the message; no state in the handler changes.
            Log.Error("Received unhandled error. " + message);
        }
    }
}
