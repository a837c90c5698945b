using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    // Can only be instantiated from subclasses internally, with actual business logic.
    // Business logic is still kept to a minimum here.
    internal abstract class InternalState : IInternalState
    {
        protected readonly BusinessLogic BusinessLogic;

        // This method has a single responsibility: check state transitions
        protected abstract bool IsValidTransition(IInternalState newState);

        public abstract void Process(Base.Types.Time currentTime);
        public ConnectionStatus ConnectionStatus { get; protected set; }
        
        internal InternalState(BusinessLogic businessLogic, ConnectionStatus status)
        {
            ConnectionStatus = status;
            BusinessLogic = businessLogic;
        }

        // This should be used for all state changes. Handles both discard and
        // preparation of new state.
        public bool DoTransition(IInternalState newState)
        {
            // A rejected transition leaves the current state untouched and neither discard nor
            // prepare runs; callers must check the result.
            if (!IsValidTransition(newState))
            {
                return false;
            }

            // Discard runs before prepare, so the old state is torn down before the new one is set
            // up.
            BusinessLogic.DiscardState(this);
            BusinessLogic.PrepareState(newState);

            return true;
        }
    }
}
