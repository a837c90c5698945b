/*
 * Client state during setup: each tick runs BusinessLogic.ProcessSetup, the reported status is
 * Idle, and DoTransition accepts only a move to logging in.
 */
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    internal class SetupState : InternalState
    {
        public SetupState(BusinessLogic businessLogic) : base(businessLogic, ConnectionStatus.Idle) { }

        protected override bool IsValidTransition(IInternalState newState)
        {
            return newState is LoggingInState;
        }

        public override void Process(Base.Types.Time currentTime)
        {
            BusinessLogic.ProcessSetup(currentTime);
        }

        public override string ToString() => "setup";
    }
}
