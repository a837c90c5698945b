/*
 * Logged-in client state that turns site connectivity into a published connection status on each
 * tick. Process runs the sub-logic and then settles on Connected, Connecting, PartiallyConnected
 * or NoneConnected. A connecting timeout limits how long Connecting is reported before a partial
 * or empty result is shown.
 */
using Shared.Client.Logic.Components.Ui;
using Shared.Base.Types;

namespace Shared.Client.Logic
{
    internal class LoggedInState : InternalState
    {
        private Timeout _connectingTimeout;
        /// <summary>
        /// Status decided on the previous tick; Process compares against it so that
        /// BusinessLogic.RefreshConnectionStatus runs only when the status changes.
        /// </summary>
        private ConnectionStatus _prevConnectedSitesStatus = ConnectionStatus.Connecting;

        public LoggedInState(BusinessLogic businessLogic, int connectingTimeout) : base(businessLogic, ConnectionStatus.Connecting)
        {
            _connectingTimeout = new Timeout(connectingTimeout, Timeout.Behavior.Normal);
        }

        protected override bool IsValidTransition(IInternalState newState)
        {
            return newState is LoggedInState ||
                newState is DisconnectingState;
        }

        public override void Process(Base.Types.Time currentTime)
        {
            //We want to be as active as possible, therefore we start at the lowest level.

            BusinessLogic.ProcessSubLogic(currentTime);

            var connectionStatus = _prevConnectedSitesStatus;
            var sitesStatus = BusinessLogic.GetConnectedSites();
            if (BusinessLogic.Status == LogicStatus.Idle && sitesStatus == BusinessLogic.ConnectedSitesStatus.All)
            {
                connectionStatus = ConnectionStatus.Connected;
                _connectingTimeout.Reset();
            }

            else if (_prevConnectedSitesStatus == ConnectionStatus.Connected)
            {
                // Losing full connectivity after being Connected drops back to Connecting and
                // activates the timeout again, so a brief drop first shows as Connecting.
                connectionStatus = ConnectionStatus.Connecting;
                _connectingTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);
            }

            else if (_connectingTimeout.HasTimedOut(currentTime))
            {
                // After the timeout fires, it is set to Inactive. The status becomes NoneConnected
                // when no site is connected and PartiallyConnected otherwise.
                _connectingTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                connectionStatus = (sitesStatus == BusinessLogic.ConnectedSitesStatus.None) ? ConnectionStatus.NoneConnected : ConnectionStatus.PartiallyConnected;
            }

            if (connectionStatus != _prevConnectedSitesStatus)
            {
                ConnectionStatus = connectionStatus;
                BusinessLogic.RefreshConnectionStatus();
            }

            _prevConnectedSitesStatus = connectionStatus;
        }

        public void ResetTimeout(int connectingTimeout)
        {
            _connectingTimeout = new Timeout(connectingTimeout, Timeout.Behavior.Normal);
            // Both the published status and the remembered status go back to Connecting, so the
            // next Process measures changes from Connecting.
            ConnectionStatus = ConnectionStatus.Connecting;
            _prevConnectedSitesStatus = ConnectionStatus.Connecting;
        }

        public override string ToString() => "loggedin";
    }
}
