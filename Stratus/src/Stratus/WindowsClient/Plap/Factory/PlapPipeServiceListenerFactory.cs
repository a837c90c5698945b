/*
 * Creates pipe listeners for the PLAP UI. Each listener is registered with the shared claims
 * handler as soon as it is created. Because the handler keeps only the last registered listener,
 * the newest listener's connections drive impersonation.
 */
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Service;
using Windows.Shared.Pipe;
using Windows.Shared.Pipe.Interfaces;
using Stratus.WindowsClient.Plap.Configuration;

namespace Stratus.WindowsClient.Plap.Factory
{
    public class PlapPipeServiceListenerFactory : IServiceListenerFactory
    {
        private readonly string _pipeServerName;
        private readonly bool _quitOnConnectionLost;
        private readonly ActionCenter _actionCenter;
        private readonly PlapUntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly string _debugName;

        public PlapPipeServiceListenerFactory(string pipeServerName, bool quitOnConnectionLost, ActionCenter actionCenter, PlapUntrustedClaimsHandler untrustedClaimsHandler, string debugName = "plapPipeServiceListener")
        {
            _pipeServerName = pipeServerName;
            _quitOnConnectionLost = quitOnConnectionLost;
            _actionCenter = actionCenter;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _debugName = debugName;
        }

        public IServiceListener CreateServiceListener()
        {
            // The overload without a user passes null through as `allowedUser`.
            return CreateServiceListener(null);
        }

        public IServiceListener CreateServiceListener(string? allowedUser)
        {
            var pipeStreamTransceiver = new PipeServiceListener(_actionCenter, _pipeServerName, _quitOnConnectionLost, _debugName, true, allowedUser);
            // Registration replaces any earlier listener in the handler, so the most recently
            // created listener is the one whose stream openings trigger claims refresh.
            _untrustedClaimsHandler.AddStreamListener(pipeStreamTransceiver);
            return pipeStreamTransceiver;
        }
    }
}
