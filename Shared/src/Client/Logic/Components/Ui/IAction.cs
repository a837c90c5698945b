/*
 * UI action contract: a state, error messages, and events for state updates, user input and
 * cancellation, plus calls that move it through Activate, Deactivate, Submit, Cancel, Finish and
 * waiting for input. State-change, activate and deactivate delegates are declared alongside it.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Ui
{
    public delegate void OnStateChangeDelegate(ActionState state);
    public delegate void OnUserInputDelegate();
    public delegate void OnActivateDelegate();
    public delegate void OnDeactivateDelegate();
    public delegate void OnCancelDelegate();
    
    public interface IAction
    {
        ActionState State { get; }
        ErrorMessage ErrorMessage { get; set; }
        /// <summary>
        /// A separate message for logout errors, kept apart from ErrorMessage.
        /// </summary>
        ErrorMessage LogoutErrorMessage { get; set; }
        
        event System.Action OnStateUpdated;
        event OnUserInputDelegate OnUserInput;
        event OnCancelDelegate OnCancel;

        void Activate();
        void Deactivate();
        void Submit();
        void Cancel();
        void Finish();
        void WaitForUserInput();
        List<ErrorMessage> GetErrorMessages();
        void RemoveErrorMessages();
    }
}
