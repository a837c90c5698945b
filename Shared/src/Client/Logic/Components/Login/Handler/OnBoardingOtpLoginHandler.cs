/*
 * Runs on-boarding with a one-time code the user types. The action's message is the configured
 * on-boarding message with its placeholder filled from the seed, or a default. Each input
 * validates the code through the login API; on success it retrieves the entitlement token and
 * finishes as logging in. Validation errors re-request the action with messages, and a failed
 * precondition returns to login. A RADIUS reinitialize request fetches a new seed before asking
 * again.
 */
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Http.Exceptions;
using System;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// The on-boarding OTP-based login handler.
    /// </summary>
    public class OnBoardingOtpLoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        private bool _cancelled;

        public OnBoardingOtpLoginHandler(IActionCenterProvider actionCenter, ControllerLoginApi controllerLoginApi, LoginData loginData): base(actionCenter, controllerLoginApi, loginData)
        {
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return false;
        }

        protected override void RemoveErrorMessages(OnBoardingOtpAction action)
        {
            // The base clears ErrorMessage, and this also clears the extra detail text.
            action.ExtraErrorMessage = null;
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            // Cancel returns to login with no error.
            Finish(LoginState.Login);
        }

        protected override void DefaultActionData(OnBoardingOtpAction action)
        {
            string message = DisplayMessages.DefaultOnBoardingOtpMessage;
            // A null or empty configured message keeps the default text.
            if (!string.IsNullOrEmpty(LoginData.OnBoardingOtpMessage))
            {
                message = RadiusChallenge.ReplaceRadiusMessagePlaceholder(LoginData.OnBoardingOtpMessage, LoginData.OnBoardingOtpSeed);
            }
            action.Message = message;
            // The seed may fill its own fields on the action; a null seed is skipped.
            LoginData.OnBoardingOtpSeed?.DefaultActionData(action);
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            if (action.Otp == null)
            {
                // A missing code is validated as an empty string.
                action.Otp = "";
            }

            try
            {
                LoginApi.ValidateOnBoardingOtp(LoginData.OnBoardingOtpSeed, action.Otp, ref _cancelled);

                // Token errors are caught here so they return to login instead of reaching the
                // outer handler, which would re-request the code.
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
            catch (ErrorMessageException e)
            {
                // Shows the error and asks for the code again without finishing the handler.
                action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                action.ExtraErrorMessage = e.UiError.ExtraMessage;
                RequestNewInput(action);
            }
            catch (HttpPreconditionFailedException)
            {
                /* currently invalid OTP throws this type. If the OTP seed was wrong (which should not happened in normal cases, because of the OTP was genereted by the same seed)
                    * the validation request after clicking the continue button would be endless, because the error message is not shown again */
                GoBackToLogin(new ErrorMessage(DisplayMessages.OnBoardingFailedError));
            }
            catch (RadiusReinitializeException e)
            {
                action.ErrorMessage = new ErrorMessage(DisplayMessages.RadiusReEnter);
                action.ExtraErrorMessage = e.ExtraMessage;
                try
                {
                    // A new seed replaces the old one. If that call fails, the old seed stays and
                    // the user is asked again anyway.
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed(); // re-initialize OTP
                }
                catch (ErrorMessageException)
                {
                    // empty
                }
                RequestNewInput(action);
            }
        }

        private void GoBackToLogin(ErrorMessage error)
        {
            Finish(new LoginHandlerResult(LoginState.Login, errorMessage: error));
        }
    }
}
