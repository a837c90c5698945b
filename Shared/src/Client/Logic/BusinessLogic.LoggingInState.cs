/*
 * Client state during login: each tick runs BusinessLogic.ProcessLoggingIn, the reported status
 * stays Idle, and the only allowed next states are setup or logged in.
 */
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    internal class LoggingInState : InternalState
    {
        public LoggingInState(BusinessLogic businessLogic) : base(businessLogic, ConnectionStatus.Idle) { }

        protected override bool IsValidTransition(IInternalState newState)
        {
            return newState is SetupState || newState is LoggedInState;
        }

        public override void Process(Base.Types.Time currentTime)
        {
            BusinessLogic.ProcessLoggingIn(currentTime);
        }
        public override string ToString() => "loggingin";
    }
}
