/*
 * Drives one login step as a user-facing action and reports its outcome through a task. A subclass
 * supplies the step's rules through the abstract hooks. This base owns the action object and
 * subscribes to its input and cancel events in Start. It completes the task either with a final
 * state through Finish, or with NeedsProcessing, which asks the caller to call Process so the
 * subclass's HandleInput runs. AutoLogin runs the same HandleInput synchronously and succeeds only
 * if the task has completed by the time it returns.
 */
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Debug;
using Shared.Http.Exceptions;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// The base login handler.
    /// </summary>
    public abstract class LoginHandler<T> : ILoginHandler where T : ILoginAction, new()
    {
        protected readonly IActionCenterProvider ActionCenter;

        /// <summary>
        /// A single action instance is reused across Start, Process and AutoLogin; the new()
        /// constraint lets the base create it.
        /// </summary>
        private readonly T _consumerLoginAction;
        /// <summary>
        /// TrySetResult keeps only the first result, so this completes at most once. Process swaps
        /// in a fresh source so the next outcome can be reported.
        /// </summary>
        private TaskCompletionSource<LoginHandlerResult> _taskSource;
        /// <summary>
        /// True only while AutoLogin runs HandleInput; during that time RequestNewInput skips
        /// requests that are not authenticating.
        /// </summary>
        private bool _autoStartOngoing;

        protected LoginHandler(IActionCenterProvider actionCenter)
        {
            _consumerLoginAction = new T();
            ActionCenter = actionCenter;
            _taskSource = new TaskCompletionSource<LoginHandlerResult>();
        }

        protected abstract bool CanAutoLogin(bool allowAutoLogin);

        protected abstract void HandleInput(T action);

        protected abstract void HandleCancel(T action);

        protected abstract void DefaultActionData(T action);

        protected abstract void RemoveErrorMessages(T action);

        public bool AutoLogin(out LoginHandlerResult loginResult, bool allowAutoLogin, bool displayAction = false)
        {
            loginResult = null;
            if (!CanAutoLogin(allowAutoLogin))
            {
                Log.Debug("Autologin not possible");
                return false;
            }

            _autoStartOngoing = true;
            DefaultActionData(_consumerLoginAction);
            if (displayAction)
            {
                // This request is made in authenticating mode, so it passes the autostart
                // suppression in RequestNewInput.
                RequestNewInput(_consumerLoginAction, true);
            }
            HandleInput(_consumerLoginAction);
            _autoStartOngoing = false;
            if (!displayAction)
            {
                // When nothing was shown, errors that HandleInput set on the action are cleared so
                // they do not surface on a later request.
                RemoveErrorMessagesInternal(_consumerLoginAction);
            }

            // If HandleInput neither finished nor required processing, the task is still pending.
            // AutoLogin then returns false and loginResult stays null.
            if (!_taskSource.Task.IsCompleted)
            {
                Log.Debug("Task could not complete on autologin");
                return false;
            }

            loginResult = _taskSource.Task.Result;
            Log.Debug($"Task completed on autologin with next state '{loginResult}'");
            return true;
        }

        public virtual void CheckPrerequisites()
        {
            //No checks by default.
        }

        public Task<LoginHandlerResult> Start()
        {
            // If necessary clean-up will be done in `HandleCancelLoginLoginAction`, but not `HandleInputLoginLoginAction`.
            DefaultActionData(_consumerLoginAction);
            // Finish is the only place these subscriptions are removed.
            _consumerLoginAction.OnUserInput += HandleInputLoginLoginAction;
            _consumerLoginAction.OnCancel += HandleCancelLoginLoginAction;
            RequestNewInput(_consumerLoginAction);
            // Cleared after the request, so a logout error passed by the overload only goes with
            // this first request of the action.
            _consumerLoginAction.LogoutErrorMessage = null;

            return _taskSource.Task;
        }

        public Task<LoginHandlerResult> Start(ErrorMessage errorMessage, ErrorMessage logoutErrorMessage = null)
        {
            Log.Info($"User input required for '{GetType().Name}'.");
            _consumerLoginAction.ErrorMessage = errorMessage;
            _consumerLoginAction.LogoutErrorMessage = logoutErrorMessage;
            return Start();
        }

        public Task<LoginHandlerResult> Process()
        {
            RemoveErrorMessagesInternal(_consumerLoginAction);
            // A fresh source is needed because the previous one already holds NeedsProcessing.
            // HandleInput then completes the new one through Finish or RequireProcessing.
            _taskSource = new TaskCompletionSource<LoginHandlerResult>();
            HandleInput(_consumerLoginAction);
            return _taskSource.Task;
        }

        private void HandleInputLoginLoginAction()
        {
            T action = _consumerLoginAction;
            // Setup wins over login when both flags are set.
            if (action.GoToSetup)
            {
                Finish(LoginState.Setup);
            }
            else if (action.GoToLogin)
            {
                Finish(LoginState.Login);
            }
            else
            {
                Log.Debug("Process new action data");
                // Any other input re-requests the action as authenticating and completes the task
                // with NeedsProcessing. Validation is left to a later Process call.
                RequestNewInput(_consumerLoginAction, true);
                RequireProcessing();
            }
        }

        protected void RequireProcessing()
        {
            // TrySetResult leaves an already completed task unchanged, so a call after Finish has
            // no effect.
            _taskSource.TrySetResult(new LoginHandlerResult(LoginState.NeedsProcessing));
        }

        private void HandleCancelLoginLoginAction()
        {
            Log.Debug("Process cancel for action");
            // The action is marked authenticating before the subclass decides how to cancel.
            RequestNewInput(_consumerLoginAction, true);
            HandleCancel(_consumerLoginAction);
        }

        public void Finish(LoginState state)
        {
            Finish(new LoginHandlerResult(state));
        }

        protected void Finish(LoginHandlerResult result)
        {
            Log.Debug($"Finish handler with new state '{result.LoginState}'");
            // Remove event-handling.
            _consumerLoginAction.OnUserInput -= HandleInputLoginLoginAction;
            _consumerLoginAction.OnCancel -= HandleCancelLoginLoginAction;

            CleanUp();
            ActionCenter.RemoveRequest(_consumerLoginAction, true);
            _taskSource.TrySetResult(result);
        }

        protected virtual void CleanUp()
        {
            // To be overridden by subclasses to perform clean-up when logging in.
        }

        protected void RequestNewInput(T action, bool authenticating = false)
        {
            // During AutoLogin only authenticating requests reach the action center. For example,
            // a subclass calling RequestNewInput(action) from HandleInput is ignored then.
            if (_autoStartOngoing && !authenticating)
            {
                Log.Debug("No action data requested because autostart is ongoing");
                return;
            }

            Log.Debug("Request new data for action");
            action.Authenticating = authenticating;
            ActionCenter.RequestNewInput(action);
        }

        private void RemoveErrorMessagesInternal(T action)
        {
            // The base clears the main error, and the subclass hook clears any extra fields.
            action.ErrorMessage = null;
            RemoveErrorMessages(action);
        }
    }


    /// <summary>
    /// Outcome of a handler: the next login state plus an optional error, which is null by default.
    /// </summary>
    public class LoginHandlerResult
    {
        public LoginState LoginState { get; }
        public ErrorMessage ErrorMessage { get; }

        public LoginHandlerResult(LoginState loginState, ErrorMessage errorMessage = null)
        {
            LoginState = loginState;
            ErrorMessage = errorMessage;
        }
    }
}
