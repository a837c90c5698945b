/*
 * Base for actions that track an in-flight submission. Processing turns true when
 * SubmitWithProcessing starts. The action listens to its own state changes and clears the flag
 * when it reaches Done or Cancelled, which raises OnProcessingDone.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public abstract class ProcessingAction : Action, IProcessingAction
    {
        private bool _processing;

        protected ProcessingAction()
        {
            // Subscribes to its own state-change event, so every subclass gets the reset without
            // overriding anything.
            OnStateChange += HandleStateChanged;
        }

        public event ProcessingDoneDelegate OnProcessingDone;

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;

                // Fires on every assignment of false, even if the flag was already false, so
                // listeners can see OnProcessingDone more than once.
                if (!_processing)
                {
                    OnProcessingDone?.Invoke();
                }
            }
        }

        private void HandleStateChanged(ActionState state)
        {
            if (state == ActionState.Done || state == ActionState.Cancelled)
            {
                Processing = false;
            }
        }

        protected void SubmitWithProcessing()
        {
            // This sets the processing property to initiate the authentication
            // and after the processing is done the OnProcessingDone event is raised.
            Processing = true;
            Submit();
        }
    }
}
