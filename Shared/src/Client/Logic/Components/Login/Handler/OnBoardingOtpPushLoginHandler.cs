using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Debug;
using Shared.Http.Exceptions;
using System;
using System.Threading.Tasks;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// The on-boarding Push-based login handler.
    /// </summary>
    public class OnBoardingOtpPushLoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        /// <summary>
        /// Null when no push is in flight. HandleInput then starts a new one, which acts as the
        /// retry.
        /// </summary>
        private PushOtpTask _pushTask;

        public OnBoardingOtpPushLoginHandler(IActionCenterProvider actionCenter, ControllerLoginApi controllerLoginApi, LoginData loginData): base(actionCenter, controllerLoginApi, loginData)
        {
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return false;
        }

        protected override void RemoveErrorMessages(OnBoardingOtpAction action)
        {
        }

        protected override void CleanUp()
        {
            if (_pushTask != null)
            {
                _pushTask.Canceled = true;
            }
            _pushTask = null;
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            Log.Info("Cancelling on-boarding with Push.");
            if (_pushTask != null)
            {
                _pushTask.Canceled = true;
                _pushTask = null;
                action.WaitingPush = false;
                // Refreshes the screen with WaitingPush cleared before finishing.
                RequestNewInput(action);
            }
            Finish(LoginState.Login);
        }

        protected override void DefaultActionData(OnBoardingOtpAction action)
        {
            action.Message =
                LoginData.OnBoardingOtpMessage?.Replace("%RADIUS_MESSAGE%", string.Empty) ?? DisplayMessages.DefaultOnBoardingOtpPushMessage;
            action.Push = true;
            action.WaitingPush = true;
            // Start OTP task in the constructor command, and let Process() process the results.
            StartOtpTask();
        }

        private void StartOtpTask()
        {
            PushOtpTask pushTask = new PushOtpTask();
            // The push validation runs on a background thread.
            pushTask.Task = Task.Run(() =>
            {
                try
                {
                    LoginApi.ValidateOnBoardingOtp(LoginData.OnBoardingOtpSeed, "push", ref pushTask.Canceled);
                }
                finally
                {
                    // Once the push validation is done, let the main login flow handle the rest.
                    if (!pushTask.Canceled)
                    {
                        // Set before RequireProcessing, so the following HandleInput sees the
                        // result as ready.
                        pushTask.HasResult = true;
                        RequireProcessing();
                    }
                }
            });
            _pushTask = pushTask;
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            // If no push response yet, display retry push input
            if (_pushTask == null)
            {
                // No push in flight, either because the last result was handled or because it was
                // canceled, so a new push request starts.
                StartOtpTask();
                action.WaitingPush = true;
                RequestNewInput(action);
                return;
            }

            // OTP task started but waiting for result
            if (_pushTask != null && !_pushTask.HasResult)
            {
                RequestNewInput(action);
                return;
            }

            // Push response came back
            action.WaitingPush = false;
            try
            {
                // Rethrows any exception from the background validation wrapped in an
                // AggregateException.
                _pushTask.Task.Wait();
                try
                {
                    LoginApi.RetrieveEntitlementToken(LoginData);
                    Finish(LoginState.LoggingIn);
                }
                catch (ErrorMessageException e)
                {
                    GoBackToLogin(e.UiError.GlobalError);
                }
            }
            catch (AggregateException ae)
            {
                // Exception types not handled here are rethrown by Handle in a new
                // AggregateException.
                ae.Handle(ex =>
                {
                    if (ex is ErrorMessageException e)
                    {
                        action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                        action.ExtraErrorMessage = e.UiError.ExtraMessage;
                        RequestNewInput(action);
                        return true;
                    }
                    if (ex is HttpPreconditionFailedException)
                    {
                        /*currently invalid OTP throws this type. If the OTP seed was wrong (which should not happened in normal cases, because of the OTP was genereted by the same seed)
                         * the validation request after clicking the Wait for security key again button would be endless, because the error message is not shown again */
                        GoBackToLogin(new ErrorMessage(DisplayMessages.OnBoardingFailedError));
                        return true;
                    }

                    return false;
                });
            }
            // Cleared so the next input starts a fresh push.
            _pushTask = null;
        }

        private void GoBackToLogin(ErrorMessage error)
        {
            Finish(new LoginHandlerResult(LoginState.Login, errorMessage: error));
        }
    }
}
