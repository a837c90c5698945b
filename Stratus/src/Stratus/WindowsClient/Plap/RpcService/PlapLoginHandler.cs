/*
 * Drives the service login for the PLAP UI by watching the ActionCenter's pending consumer actions
 * and turning its own state into LoginContract replies. When pending actions change, the first one
 * that is a login action is stored. It then either records errors, is kept as an onboarding
 * action, is left waiting for credentials, or is answered automatically through PlapResponse.
 * Initialize resets the state, Login stores credentials and resubmits the action, Onboard submits
 * a pin, and GetPlapLoginContract reports progress. The reported state comes from the connection
 * status, _lastError, _loginOnGoing and _onboarding, and CleanState clears the last three
 * together.
 */
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Resources;
using Shared.Service;
using Shared.Service.Exceptions;
using Shared.Service.Interfaces;
using Stratus.WindowsClient.Plap.RpcService.Contracts;
using Stratus.WindowsClient.Utility;

namespace Stratus.WindowsClient.Plap.RpcService
{
    /// <summary>
    /// The snake-devouring-SDP-tail:
    ///
    /// 1. Client does login: subscribes to actioncenter for pending actions.
    /// 2. Service login: Wait for service to wake up (cleanState start) and be idle before trying to login.
    /// 2. Client gets loginaction: LoginAction are persisted and HandleLoginAction are called if not Authenticating.
    /// 3. Client responds to LoginAction.
    /// 4. Service handles the Action.
    /// 5. Service authenticates.
    /// 6. Client request loginstatus (REPEAT!) until success or error.
    ///
    /// </summary>
    public class PlapLoginHandler : IServiceConfigHandler, IDisposable
    {
        /// <summary>
        /// Returned by Initialize and IsInitialized.
        /// </summary>
        public enum InitializeStatusCode
        {
            Initializing,
            Initialized,
            AlreadyLoggedIn,
            OtherUserLoggedIn
        }
        
        /// <summary>
        /// The names of these values are sent as text in LoginContract.Status.
        /// </summary>
        public enum LoginState
        {
            Stopped,
            Waiting,
            Success,
            OnboardingRequired,
            Error,
            ErrorOnboarding
        }

        /// <summary>
        /// GetLoginContract maps Generic to LoginState.Error and Onboarding to
        /// LoginState.ErrorOnboarding.
        /// </summary>
        private enum ErrorCode
        {
            Success,
            Generic,
            Onboarding
        }
        
        /// <summary>
        /// Set by a setup failure, by an action's errors or by an unsupported provider; cleared by
        /// CleanState.
        /// </summary>
        private ServiceError<ErrorCode> _lastError;
        private readonly ActionCenter _actionCenter;
        private readonly IConfiguratorManager _configurationManager;
        /// <summary>
        /// Set only by Dispose; HandleLoginAction ignores actions once it is true.
        /// </summary>
        private bool _stopRunning;

        /// <summary>
        /// True after a submission by SetConfigRenewed or Onboard. Errors, logout and CleanState
        /// set it back to false. It decides between Waiting and Stopped.
        /// </summary>
        private bool _loginOnGoing;
        // Track when the user is trying to onboard.
        private bool _onboarding;
        /// <summary>
        /// Last login action seen. It survives CleanState and is dropped only by Initialize after a
        /// logout.
        /// </summary>
        private ILoginAction _loginAction;
        /// <summary>
        /// Captured by HandleLoginAction. CleanState leaves it in place; only Initialize clears it.
        /// </summary>
        private OnBoardingOtpAction _onboardingAction;

        /// <summary>
        /// Last setup error message; CleanState does not clear it.
        /// </summary>
        public string SetupError { get; private set; }
        public string PlapStatus => GetConnectionStatusString(_actionCenter.ConnectionStatus);

        public PlapLoginHandler(ActionCenter actionCenter, IConfiguratorManager configurationManager)
        {
            _actionCenter = actionCenter;
            _configurationManager = configurationManager;
            // Dispose only sets _stopRunning, so later events still reach ConsumerActionsUpdated
            // and are turned away in HandleLoginAction.
            _actionCenter.OnPendingConsumerActionsUpdated += ConsumerActionsUpdated;
        }

        public void Dispose()
        {
            _stopRunning = true;
        }

        /// <summary>
        /// Resets the action center together with the error and progress flags, so a new attempt
        /// does not report the outcome of an earlier one.
        /// </summary>
        private void CleanState()
        {
            _actionCenter.CleanState();
            _lastError = null;
            _onboarding = false;
            _loginOnGoing = false;
        }

        public void SetConfigRenewed()
        {
            CleanState();
            
            // The callback runs only on a setup failure and records it as a Generic error, which
            // GetLoginContract reports as Error unless the service is connected.
            _actionCenter.SetupLogic.RetrieveSetup(e =>
            {
                _lastError = new ServiceError<ErrorCode>(ErrorCode.Generic, e.Message);
                SetupError = e.Message;
            });

            // Prefers the stored action and otherwise asks the action center for the current first
            // pending one.
            var action = _loginAction ?? GetLoginAction();
            
            if (action == null)
            {
                // With no action but a logged-in service, a logout is requested, which should make
                // the service offer a fresh login action.
                if (_actionCenter.ConnectionStatus.IsLoggedIn())
                {
                    Log.Debug("No action exists and service is connected, logout!");
                    RequestLogout();
                    return;
                }
                
                Log.Warn("No action exists, wait for service to respond with new");
                return;
            }

            // Marked as ongoing before submitting, so status polls report Waiting rather than
            // Stopped while the service works.
            _loginOnGoing = true;
            action.SubmitWithLinks(false, true);
        }

        public void Reload()
        {
            Log.Info("Reloading configuration.");
            SetConfigRenewed();
        }

        private bool CheckActionAuthenticating(ILoginAction loginAction)
        {
            // True only for a non-null action that implements IAuthenticationsAction and is not
            // authenticating right now. Initialize, IsInitialized, Login and HandleLoginAction use
            // it as the test for a held action that can take credentials.
            return loginAction != null && 
                   !loginAction.Authenticating && 
                   (loginAction as IAuthenticationsAction) != null;
        }

        /// <summary>
        /// The plap ui is requesting the service to clean up and prepare to login the user.
        ///
        /// Make sure we have a service that one are prepared to communicate with.
        /// </summary>
        public InitializeStatusCode Initialize(string username, string domain, string loggedInPlapUser, bool userActiveSession)
        {
            // Both user checks run before any state is reset, so an already-served user or another
            // active session leaves the current login untouched.
            if (CheckUserAlreadyLoggedIn(username, domain, loggedInPlapUser))
            {
                Log.Debug("Requested user is already logged in.");
                return InitializeStatusCode.AlreadyLoggedIn;
            }
            
            if (userActiveSession)
            {
                Log.Debug("There is another user logged in already.");
                return InitializeStatusCode.OtherUserLoggedIn;
            }

            // The onboarding action is dropped here because CleanState does not clear it.
            _onboardingAction = null;
            CleanState();
            
            // A usable stored action means the handler is ready at once; otherwise stored
            // credentials are removed so an old login is not replayed.
            if (CheckActionAuthenticating(_loginAction))
            {
                Log.Debug("LoginAction is in good state.");
                return InitializeStatusCode.Initialized;
            }

            _configurationManager.RemoveCredentials();
            
            // If connected, logging out and forgetting the action leaves ConsumerActionsUpdated to
            // store the next one. If disconnected, Reload resubmits to get one.
            if (RequestLogout())
            {
                Log.Debug("Service is connected but not from the requested user.");
                _loginAction = null;
            }
            else
            {
                Log.Debug("Reload service to get a login action");
                Reload();
            }
            
            return InitializeStatusCode.Initializing;
        }

        public InitializeStatusCode IsInitialized()
        {
            // Ready only when the service is disconnected and a usable action is held, so a
            // connected service keeps reporting Initializing until its logout completes.
            if (_actionCenter.ConnectionStatus.IsDisconnected() && CheckActionAuthenticating(_loginAction))
                return InitializeStatusCode.Initialized;
            
            return InitializeStatusCode.Initializing;
        }

        private bool CheckUserAlreadyLoggedIn(string username, string domain, string loggedInPlapUser)
        {
            // The match is case-insensitive and counts only while the service is logged in.
            var plapUserString = Windows.Shared.UserSessionInfo.WindowsUser.CreateUserString(username, domain);
            
            // If service is logged in as current user then respond.
            if (_actionCenter.ConnectionStatus.IsLoggedIn() &&
                string.Equals(plapUserString, loggedInPlapUser, StringComparison.CurrentCultureIgnoreCase))
            {
                Log.Debug("Service is already logged in for user '"+plapUserString+"', no need to reinitialize");
                return true;
            }
            
            return false;
        }

        public bool Login(Credentials credentials)
        {
            Log.Debug(string.Format("Doing login with '{0}'", credentials));

            // Rejects the login unless a held action can take credentials, so credentials are
            // never stored without something to submit them to.
            if (!CheckActionAuthenticating(_loginAction))
            {
                Log.Warn("Can't login, no action exists");
                return false;
            }

            Log.Info(string.Format("Request to login for user '{0}'", credentials.Username));
            
            // Credentials are stored before SetConfigRenewed, because that call resubmits the held
            // action.
            _configurationManager.StoreCredentials(credentials);
            SetConfigRenewed();

            return true;
        }
        
        public bool RequestLogout()
        {
            // Returns false without side effects when already disconnected; callers use the result
            // to tell whether a logout was sent.
            if (_actionCenter.ConnectionStatus.IsDisconnected())
                return false;
            
            Log.Debug("Logging out PLAP service");

            _loginOnGoing = false;
            // Logut is requested by plap user.
            _actionCenter.Logout(null, true);
            return true;
        }

        /// <summary>
        /// Only the two partial-connection states get readable text; every other status uses its
        /// enum name.
        /// </summary>
        private static string GetConnectionStatusString(ConnectionStatus status)
        {
            switch (status)
            {
                case ConnectionStatus.PartiallyConnected:
                    return "Connected to some gateways but not all.";
                case ConnectionStatus.NoneConnected:
                    return "Connected to 0 gateways.";
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Only valid if the pc user and plap user is the same.
        /// </summary>
        public LoginContract GetPlapLoginContract()
        {
            LoginContract response;

            // If login method is onboarding save secret & image in response.
            if (_onboardingAction!=null && !_onboardingAction.Push && !_onboarding)
            {
                response = GetOnboardingLoginContract();
            }
            else
            {
                response = GetLoginContract();
            }
            
            Log.Debug("Current login status '"+response.Status+"'");

            // Any error message gets a trailing period, so Unsupported provider becomes
            // Unsupported provider.; with no error this is an empty string.
            response.Error = _lastError?.ErrorMessage != null ? _lastError?.ErrorMessage + "." : "";

            return response;
        }

        private LoginContract GetOnboardingLoginContract()
        {
            Log.Debug("OnboardingAction found");

            var response = new LoginContract
            {
                Status = LoginState.OnboardingRequired.ToString(),
                OnboardingSecret = _onboardingAction.Secret,
                OnboardingMessage = _onboardingAction.Message
            };

            // The image is set only when a barcode exists; otherwise OnboardingImage stays null.
            if (!String.IsNullOrEmpty(_onboardingAction.Barcode))
            {
                response.OnboardingImage = Graphics.ConvertToBitmap(_onboardingAction.Barcode);
            }

            return response;
        }

        private LoginContract GetLoginContract()
        {
            LoginState loginState = LoginState.Success;
            string loginMessage = "";

            // The checks are in order of precedence. A connected service reports Success even with
            // a stale error, an error beats an ongoing login, and with none of these the state is
            // Stopped.
            if (_actionCenter.ConnectionStatus == ConnectionStatus.Connected)
            {
                Log.Debug("Service is connected");
                loginState = LoginState.Success;
            }
            else if (_lastError != null)
            {
                switch (_lastError.ErrorType)
                {
                    case ErrorCode.Generic:
                    {
                        Log.Debug("There are errors '" + _lastError.ErrorMessage + "'");
                        loginState = LoginState.Error;
                        break;
                    }
                    case ErrorCode.Onboarding:
                    {
                        Log.Info("PLAP tried logging in using unsupported on-boarding '" + _lastError.ErrorMessage + "'");
                        loginState = LoginState.ErrorOnboarding;
                        break;
                    }
                }
            }
            else if (_loginOnGoing)
            {
                Log.Debug("Waiting for service to handle request!");
                loginState = LoginState.Waiting;

                // A push onboarding in progress uses its own message or the default push text.
                // Otherwise the text depends on whether the service is already logged in.
                if (_onboardingAction!=null && _onboardingAction.WaitingPush)
                {
                    Log.Debug("Waiting for push onboarding");
                    loginMessage = _onboardingAction.Message ?? DisplayMessages.DefaultOnBoardingOtpPushMessage;
                }
                else if (_actionCenter.ConnectionStatus.IsLoggedIn())
                {
                    loginMessage = "Connecting to EvsaTix SDP";
                }
                else
                {
                    loginMessage = "Signing into EvsaTix SDP";
                }
            }
            else
            {
                Log.Debug("Service stopped unexpectedly");
                loginState = LoginState.Stopped;
            }

            return new LoginContract
            {
                Status = loginState.ToString(),
                WaitingMessage = loginMessage
            };
        }

        public bool Onboard(string pin)
        {
            // Without an onboarding action there is nothing to attach the pin to, so nothing
            // changes.
            if (_onboardingAction == null)
            {
                return false;
            }

            Log.Debug("Submit onboarding pin");
            // CleanState runs first, because it would reset the two flags set next. Those flags
            // make status polls report Waiting instead of the onboarding contract.
            CleanState();
            _onboarding = true;
            _loginOnGoing = true;
            _onboardingAction.Otp = pin;
            _onboardingAction.Submit();

            return true;
        }
        
        private void ConsumerActionsUpdated()
        {
            var loginAction = GetLoginAction();

            // Updates without a login action at the head leave the stored action unchanged.
            if (loginAction == null)
            {
                return;
            }
            Log.Debug($"Stored a loginaction '{loginAction.GetType()}' for PLAP service");
            // Stored before handling, even when HandleLoginAction then ignores the action, so
            // Login and Initialize can still find it.
            _loginAction = loginAction;

            HandleLoginAction(loginAction);
        }

        private ILoginAction GetLoginAction()
        {
            var pendingConsumerActions = _actionCenter.GetPendingConsumerActions();

            if (pendingConsumerActions == null || pendingConsumerActions.Count == 0)
                return null;

            // Only the first pending action is considered. If it is not an ILoginAction the result
            // is null, whatever follows it.
            return pendingConsumerActions.First() as ILoginAction;
        }

        private void HandleLoginAction(ILoginAction loginAction)
        {
            if (loginAction.Authenticating || _stopRunning)
            {
                Log.Trace("Service is authenticating or should be disposed");
                return;
            }

            // Errors are joined with spaces, so Bad password and Try again give the message Bad
            // password Try again.
            var errors = GetErrors(loginAction);
            if (errors != null && errors.Count > 0)
            {
                Log.Trace("Login action contained errors");
                _lastError = new ServiceError<ErrorCode>(ErrorCode.Generic, string.Join(" ", errors));
                _loginOnGoing = false;
                return;
            }
            
            // An onboarding action is kept for Onboard and GetPlapLoginContract, and an action
            // that can take credentials waits for Login. Any other action is answered
            // automatically.
            var action = loginAction as OnBoardingOtpAction;
            if (action != null)
            {
                Log.Debug("Got onboarding action");
                _onboardingAction = action;
            }
            else if (CheckActionAuthenticating(loginAction))
            {
                Log.Debug("Got authentication action");
                return;
            }
            else
            {
                RespondToAction(loginAction);
            }                                  
        }
        
        private void RespondToAction(ILoginAction loginAction)
        {
            Log.Debug("Responding to action.");

            try
            {
                // PlapResponse gets the configuration manager. The two unsupported-provider
                // exceptions below become reported errors; any other exception goes to the caller.
                loginAction.PlapResponse(_configurationManager);
            }
            catch (OnboardingProviderNotSupportedException)
            {
                Log.Warn("On-boarding with two-factor authentication not supported in PLAP.");
                _lastError = new ServiceError<ErrorCode>(ErrorCode.Onboarding, "On-boarding not supported");
                
                _loginOnGoing = false;
                // The action is cancelled and the ongoing flag cleared, so status polls report the
                // recorded error rather than Waiting.
                loginAction.Cancel();
            }
            catch (ProviderNotSupportedException)
            {
                Log.Warn("Unsupported provider selected.");
                _lastError = new ServiceError<ErrorCode>(ErrorCode.Generic, "Unsupported provider");
                
                _loginOnGoing = false;
                loginAction.Cancel();
            }
        }
        
        private static List<string> GetErrors(ILoginAction loginAction)
        {
            // Null when the action reports no errors. Otherwise only the messages that
            // ErrorMessage.HasError accepts are kept.
            var errors = loginAction.GetErrorMessages();

            if (errors == null)
                return null;

            return errors
                .Where(ErrorMessage.HasError)
                .Select(error => error.Message).ToList();
        }
    }
}
