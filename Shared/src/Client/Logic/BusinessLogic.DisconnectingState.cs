/*
 * Client state while disconnecting: each tick runs BusinessLogic.ProcessDisconnecting, and the
 * reported status is Disconnecting.
 */
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    internal class DisconnectingState : InternalState
    {
        public DisconnectingState(BusinessLogic businessLogic) : base(businessLogic, ConnectionStatus.Disconnecting) { }

        protected override bool IsValidTransition(IInternalState newState)
        {
            // DoTransition refuses any target other than idle, logging in or setup.
            return newState is IdleState || newState is LoggingInState ||
                newState is SetupState;
        }

        public override void Process(Base.Types.Time currentTime)
        {
            BusinessLogic.ProcessDisconnecting();
        }

        public override string ToString() => "disconnecting";
    }
}
