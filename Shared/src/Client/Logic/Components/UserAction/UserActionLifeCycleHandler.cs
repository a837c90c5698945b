/*
 * Base class for the remedy handlers: each subclass turns its consumable into a user action in
 * Consume and handles the user's answer in Process. RequestAction locks the action's identifier,
 * applies display properties, and attaches state and cancel handlers. Those handlers enqueue
 * answered actions, and release and remove finished or cancelled ones. The overridable
 * InitiateAction then shows the action. ShowSuccessfulFeedback or RemoveCancelledAction ends its
 * life by removing the request and releasing the identifier.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Types = Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Handler for UserAction messages. Inherit from this type when
    /// developing an action specific implementaion of the
    /// UserAction consumption and processing mechanism.
    /// </summary>
    public abstract class UserActionLifeCycleHandler
    {
        /// <summary>
        /// Shared with the subclasses, which use it for every UI request, queueing and validation
        /// call.
        /// </summary>
        protected UserActionLifeCycleLogic Logic;

        protected UserActionLifeCycleHandler(UserActionLifeCycleLogic logic)
        {
            Logic = logic;
        }

        /// <summary>
        /// Consume UserAction blueprints
        /// </summary>
        public virtual void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
        }

        /// <summary>
        /// Process UserActions
        /// </summary>
        public virtual void Process(IUserAction action)
        {

        }
        
        /// <summary>
        /// Null props leave the action untouched and send nothing. Otherwise the action is sent
        /// once with the fullscreen flag and, if that flag was true, sent again with it cleared.
        /// Example: ShowFullscreen true gives two requests, the first true and the second false.
        /// </summary>
        private void UpdateConsumableProps(IUserAction action, Types.ConsumableProperties props)
        {
            if (props == null)
            {
                return;
            }

            action.ShowFullscreen = props.ShowFullscreen;
            action.Source = props.DisplayName;
            Logic.RequestNewInput(action);

            if (!props.ShowFullscreen)
            {
                return;
            }

            action.ShowFullscreen = false;
            Logic.RequestNewInput(action);
        }
        
        protected void RequestAction(IUserAction action, Types.ConsumableProperties props)
        {
            // If the identifier is already locked, the existing action gets the new display
            // properties. The new action is dropped without handlers and without InitiateAction.
            if (!Logic.LockActionIdentifier(action.Id, out var lockedUserInteraction))
            {
                UpdateConsumableProps(lockedUserInteraction, props);
                return;
            }

            UpdateConsumableProps(action, props);
            
            action.OnStateUpdated += () =>
                                          {
                                              var state = action.State;
                                              // A received answer marks the action busy and
                                              // enqueues it for processing. Done releases the
                                              // identifier and removes the request.
                                              if (state == ActionState.UserInputReceived)
                                              {
                                                  action.Processing = true;
                                                  Logic.EnqueueAction(action);
                                              }

                                              if (state == ActionState.Done)
                                              {
                                                  Logic.ReleaseActionIdentifier(action);
                                                  Logic.RemoveRequest(action);
                                              }
                                         };

            action.OnCancel += () =>
                               {
                                   RemoveCancelledAction(action);
                               };

            // Runs last, after all handlers are attached, so an override that removes the action
            // or requests input works on a fully wired action.
            InitiateAction(action);
        }

        protected virtual void InitiateAction(IUserAction action)
        {
            Logic.RequestNewInput(action);
        }

        protected void RemoveCancelledAction(IUserAction action)
        {
            var actionType = action.GetType().Name;
            // The regex puts a space before each new word of the type name; for example,
            // EnterPasswordSamlAction becomes Enter Password Saml Action.
            Debug.Log.Info(Regex.Replace(actionType, @"([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 ") +
                           " with message '" + action.Message + "' has been cancelled by the user.");
            Logic.RemoveRequest(action);
            Logic.ReleaseActionIdentifier(action);
        }

        protected void ShowSuccessfulFeedback(IUserAction action)
        {
            action.ShowSuccessfulCheck = true;
            Logic.RequestNewInput(action);

            // The request is removed and the identifier released two seconds later on a
            // continuation, so the check mark stays visible until then. The calling thread does
            // not wait.
            Task.Delay(2000).ContinueWith(task =>
            {
                Logic.RemoveRequest(action);
                Logic.ReleaseActionIdentifier(action);
            });
        }
    }
}
