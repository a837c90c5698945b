/*
 * Base class for UI actions. An action moves between waiting for input, input received, cancelled
 * and done, and raises events as it does. Finish, Submit, Cancel and WaitForUserInput all go
 * through the State setter. That setter raises OnStateChange on every assignment, but raises
 * OnStateUpdated and OnUserInput only when the state really changes. Activate and Deactivate raise
 * their events without touching state. A single ErrorMessage slot feeds GetErrorMessages and is
 * cleared by RemoveErrorMessages.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui
{
    public abstract class Action : IAction
    {
        private ActionState _state;

        public event OnStateChangeDelegate OnStateChange;
        public event System.Action OnStateUpdated;
        public event OnActivateDelegate OnActivate;
        public event OnDeactivateDelegate OnDeactivate;
        public event OnUserInputDelegate OnUserInput;
        public event OnCancelDelegate OnCancel;

        public ActionState State
        {
            get => _state;
            private set
            {
                // Raised before the equality check, so assigning the current state still notifies
                // subscribers; calling Submit twice fires OnStateChange twice but OnUserInput
                // once.
                OnStateChange?.Invoke(value);

                if (_state != value)
                {
                    _state = value;

                    OnStateUpdated?.Invoke();

                    if (_state == ActionState.UserInputReceived)
                    {
                        OnUserInput?.Invoke();
                    }
                }
            }
        }

        public ErrorMessage ErrorMessage { get; set; }
        public ErrorMessage LogoutErrorMessage { get; set; }

        protected Action()
        {
            _state = ActionState.WaitingForUserInput;
        }

        public virtual List<ErrorMessage> GetErrorMessages()
        {
            var errorMessages = new List<ErrorMessage>();

            // The base list holds exactly one entry, which is null when no error is set.
            errorMessages.Add(ErrorMessage);

            return errorMessages;
        }

        public virtual void RemoveErrorMessages() => ErrorMessage = null;

        public void Finish() => State = ActionState.Done;

        public void Activate() => OnActivate?.Invoke();

        public void Deactivate() => OnDeactivate?.Invoke();

        public void Submit() => State = ActionState.UserInputReceived;

        public void Cancel()
        {
            State = ActionState.Cancelled;
            // OnCancel fires after the setter's events, whatever the previous state was.
            OnCancel?.Invoke();
        }

        public void WaitForUserInput() => State = ActionState.WaitingForUserInput;

        /// <summary>
        /// Only these two events are cleared; the other four keep their subscribers.
        /// </summary>
        public void ResetEvents()
        {
            OnCancel = null;
            OnUserInput = null;
        }
    }
}
