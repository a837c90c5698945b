/*
 * Client state with nothing to do: Process is empty, the status is Idle, and DoTransition accepts
 * only setup, logged in or logging in as the next state.
 */
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    internal class IdleState : InternalState
    {
        public IdleState(BusinessLogic businessLogic) : base(businessLogic, ConnectionStatus.Idle) { }

        protected override bool IsValidTransition(IInternalState newState)
        {
            return newState is SetupState ||
                newState is LoggedInState ||
                newState is LoggingInState;
        }

        public override void Process(Base.Types.Time currentTime) { }
        public override string ToString() => "idle";
    }
}
