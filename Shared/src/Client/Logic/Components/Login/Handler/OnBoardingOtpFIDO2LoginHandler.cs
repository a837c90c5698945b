/*
 * Runs on-boarding with a FIDO2 key. Filling in the action starts a background task that registers
 * or authenticates against the seed's challenge. It repeats until a result arrives, an error ends
 * the attempt, or the task is canceled, and a result is then validated through the login API.
 * Unless canceled, the task sets HasResult and calls RequireProcessing, which completes the
 * handler's task with NeedsProcessing so that a Process call runs HandleInput. HandleInput then
 * returns to login with the stored error, or retrieves the entitlement token and finishes as
 * logging in. The background task and the calling thread share _fido2Task and _backToLoginError.
 */
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.FIDO2;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Shared.Client.Logic.Components.Login.Handler
{
    public class OnBoardingOtpFIDO2LoginHandler : ConnectLoginHandler<OnBoardingOtpAction>
    {
        /// <summary>
        /// Set by the background task when the attempt must end; when it is non-null, HandleInput
        /// returns to login with it.
        /// </summary>
        private ErrorMessage _backToLoginError = null;

        private readonly IFIDO2Communication _fido2Communication;
        /// <summary>
        /// The current attempt. It is null when none was started or after HandleInput has consumed
        /// its result.
        /// </summary>
        private FIDO2OtpTask _fido2Task = null;

        public OnBoardingOtpFIDO2LoginHandler(IActionCenterProvider actionCenter, ControllerLoginApi controllerLoginApi, IFIDO2Communication fido2Communication, LoginData loginData): base(actionCenter, controllerLoginApi, loginData)
        {
            _fido2Communication = fido2Communication;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            // Auto-login is refused, so AutoLogin always returns false for this handler.
            return false;
        }

        protected override void RemoveErrorMessages(OnBoardingOtpAction action)
        {
        }

        protected override void CleanUp()
        {
            if (_fido2Task != null)
            {
                // The flag is read by the background loop and passed by reference to the
                // validation call. Once it is set, the task's finally block does not request
                // processing.
                _fido2Task.Canceled = true;
            }
            _fido2Task = null;
        }

        protected override void HandleCancel(OnBoardingOtpAction action)
        {
            Log.Info("Cancelling on-boarding with FIDO2.");
            if (_fido2Task != null)
            {
                _fido2Task.Canceled = true;
                _fido2Task = null;
                action.WaitingPush = false;
            }
            // Returns to login with no error, whether or not an attempt was running.
            Finish(LoginState.Login);
        }

        protected override void DefaultActionData(OnBoardingOtpAction action)
        {
            // Falls back to the default push message when no on-boarding message is configured.
            action.Message = LoginData.OnBoardingOtpMessage ?? DisplayMessages.DefaultOnBoardingOtpPushMessage;
            action.FIDO2 = true;
            // Start OTP task in the constructor command, and let Process() process the results.
            StartOtpTask(action);
        }

        private void StartOtpTask(OnBoardingOtpAction action)
        {
            // Each attempt gets its own task object, so an earlier canceled attempt that ends late
            // checks its own flag and not the new one's.
            FIDO2OtpTask fido2Task = new FIDO2OtpTask();
            _backToLoginError = null;
            fido2Task.Task = Task.Run(async () =>
            {
                try
                {
                    string registrationResult = null;
                    // The cast holds because the factory creates this handler only for a FIDO2
                    // seed.
                    FIDO2Otp fido2Request = (FIDO2Otp)LoginData.OnBoardingOtpSeed;
                    FIDO2ErrorCode lastErrorCode = FIDO2ErrorCode.NO_ERROR;
                    while (!fido2Task.Canceled)
                    {
                        FIDO2Error error;
                        if (fido2Request.IsRegistrationFlow)
                        {
                            FIDO2Result result = await _fido2Communication.Register(fido2Request.Challenge);
                            registrationResult = result.Result;
                            error = result.ErrorCode;
                        }
                        else
                        {
                            FIDO2Result result = await _fido2Communication.Authenticate(fido2Request.Challenge);
                            registrationResult = result.Result;
                            error = result.ErrorCode;
                        }
                        // A cancel during the await ends the task quietly, and the finally block
                        // then skips RequireProcessing.
                        if (fido2Task.Canceled)
                        {
                            return;
                        }
                        // Success needs both a non-empty result and NO_ERROR.
                        if (!string.IsNullOrEmpty(registrationResult) && error.error_code == FIDO2ErrorCode.NO_ERROR)
                        {
                            break;
                        }
                        // An error is acted on only when its code differs from the previous one;
                        // repeats of the same code just sleep 500 ms and try again. For example, a
                        // retryable code seen twice in a row updates the action once.
                        if (lastErrorCode != error.error_code)
                        {
                            lastErrorCode = error.error_code;
                            Log.Error($"Error while using FIDO2 devices. Error code: {error.error_code}");

                            // Retryable and invalid-key errors keep looping and re-request the
                            // action. Unlock errors and all other errors store a back-to-login
                            // error and stop the loop.
                            if (error.ShouldRetry())
                            {
                                action.ErrorMessage = null;
                                RequestNewInput(action);
                            }
                            else if (error.IsInvalidKey())
                            {
                                action.ErrorMessage = new ErrorMessage(DisplayMessages.FIDO2IncorrectKeyError);
                                RequestNewInput(action);
                            }
                            else if (error.IsUnlockError())
                            {
                                _backToLoginError = new ErrorMessage(DisplayMessages.FIDO2UnlockKeyError);
                                break;
                            }
                            else
                            {
                                _backToLoginError = new ErrorMessage(DisplayMessages.OnBoardingFailedError);
                                break;
                            }
                        }
                        else
                        {
                            // Avoid spamming the FIDO2 key during Touch-ID authentication.
                            Thread.Sleep(500);
                        }
                    }
                    if (registrationResult != null)
                    {
                        // The task's Canceled field is passed by reference, so the callee can see
                        // a cancel set while it runs.
                        LoginApi.ValidateOnBoardingOtp(LoginData.OnBoardingOtpSeed, registrationResult, ref fido2Task.Canceled);
                    }
                }
                catch (ErrorMessageException e)
                {
                    // Stores the error, so the finally block reports it and HandleInput returns to login.
                    _backToLoginError = new ErrorMessage(e.Message);
                }
                catch (Exception e)
                {
                    // Any other failure is logged and replaced by the generic on-boarding error.
                    Log.Error($"Error while validating FIDO2 on-boarding: {e.Message}");
                    _backToLoginError = new ErrorMessage(DisplayMessages.OnBoardingFailedError);
                }
                finally
                {
                    // Runs after success, a stored error and a caught exception alike, so a
                    // non-canceled attempt always signals the handler.
                    if (!fido2Task.Canceled)
                    {
                        fido2Task.HasResult = true;
                        RequireProcessing();
                    }
                }
            });
            _fido2Task = fido2Task;
        }

        private void GoBackToLogin(ErrorMessage error)
        {
            Finish(new LoginHandlerResult(LoginState.Login, errorMessage: error));
        }

        protected override void HandleInput(OnBoardingOtpAction action)
        {
            // If no FIDO2 response yet, display "pick up your FIDO2 now" screen.
            if (_fido2Task != null && !_fido2Task.HasResult)
            {
                // Still waiting: the action is re-requested and the handler's task stays pending,
                // so no state change happens yet.
                RequestNewInput(action);
                return;
            }

            // The FIDO2 response came back - click the "Continue" button.
            if (_backToLoginError != null)
            {
                GoBackToLogin(_backToLoginError);
            }
            else
            {
                try
                {
                    LoginApi.RetrieveEntitlementToken(LoginData);
                    Finish(LoginState.LoggingIn);
                }
                catch (ErrorMessageException e)
                {
                    // A failure while fetching the token returns to login with the global error.
                    GoBackToLogin(e.UiError.GlobalError);
                }
            }
            // Reset after the handler has finished either way, dropping the consumed attempt.
            _backToLoginError = null;
            _fido2Task = null;
        }
    }
}
