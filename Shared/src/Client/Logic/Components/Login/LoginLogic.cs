/*
 * Runs the login as a chain of handlers picked by the state of the last result. Process is called
 * repeatedly and blocks on each handler's task. The first call tries auto login through a handler
 * built from the provider. Later calls build the handler for the previous state (Login or
 * OnBoardingOtp), check its prerequisites and start it. A NeedsProcessing result makes the next
 * call resume the same handler through Process. Process returns true once a handler reaches
 * LoggingIn.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.Login
{
    public class LoginLogic : IDisposable
    {
        private readonly LoginData _loginData;

        private readonly bool _autoLogin;

        private readonly LoginHandlerFactory _loginHandlerFactory;

        private readonly bool _isPlap;

        /// <summary>
        /// Cleared on the first Process call, so auto login is tried at most once per instance.
        /// </summary>
        private bool _autoLoginEnabled = true;

        private LoginHandlerResult _loginResult;

        /// <summary>
        /// Unset until a later handler is chosen; StartNewLoginTask uses it to decide how a failed
        /// prerequisite is handled.
        /// </summary>
        private LoginState? _previousLoginState;

        private ILoginHandler _handler;

        public LoginLogic(LoginHandlerFactory loginHandlerFactory, LoginData loginData, bool autoLogin, bool isPlap)
        {
            _loginData = loginData;
            _autoLogin = autoLogin;
            _loginHandlerFactory = loginHandlerFactory;
            _isPlap = isPlap;
        }

        public void Dispose()
        {
            // Finishing the current handler with LoggingIn ends any handler still active when the
            // logic is disposed.
            _handler?.Finish(LoginState.LoggingIn);
        }

        public bool Process(ErrorMessage logoutErrorMessage, bool removeCredentialsOnLogout)
        {
            Task<LoginHandlerResult> task;
            // The resume path reuses the current handler and skips both the stored-credentials
            // setting and the choice of handler.
            if (_loginResult?.LoginState == LoginState.NeedsProcessing)
            {
                task = _handler.Process();
            }
            else
            {
                if (_isPlap)
                {
                    // PLAP never uses stored credentials; otherwise they are used unless the
                    // logout asked to remove them.
                    _loginData.UseStoredCredentials = false;
                }
                else
                {
                    _loginData.UseStoredCredentials = !removeCredentialsOnLogout;
                }

                if (PrepareNextTask(_loginData, out var uiError))
                {
                    return true;
                }

                // An error from a failed auto login takes precedence over the error of the
                // previous result.
                var errorMessage = uiError?.IfLocalOtherwiseGlobalError() ?? _loginResult?.ErrorMessage;
                task = StartNewLoginTask(errorMessage, logoutErrorMessage);
                // A null task means prerequisites failed for a later handler and _loginResult
                // already holds a Login result with that error, so the next call builds a Login
                // handler that shows it.
                if (task == null)
                {
                    return false;
                }
            }

            // task.Result blocks the calling thread until the handler completes.
            _loginResult = task.Result;
            return _loginResult.LoginState == LoginState.LoggingIn;
        }

        private bool PrepareNextTask(LoginData loginData, out UiError uiError)
        {
            uiError = null;
            if (_autoLoginEnabled)
            {
                _autoLoginEnabled = false;
                if (TryAutoLogin(loginData, out uiError))
                    return true;
            }
            else
            {
                // With no previous result, the chain starts at Login. For example, OnBoardingOtp
                // gives the onboarding handler, and LoggingIn returns true without creating any
                // handler.
                var newState = _loginResult?.LoginState ?? LoginState.Login;
                if (newState == LoginState.LoggingIn)
                    return true;

                _handler = GetHandler(loginData, newState);
                _previousLoginState = _loginResult?.LoginState;
            }
            return false;
        }

        private Task<LoginHandlerResult> StartNewLoginTask(ErrorMessage errorMessage, ErrorMessage logoutErrorMessage)
        {
            try
            {
                _handler.CheckPrerequisites();
            }
            catch (ErrorMessageException e)
            {
                // For the first handler, with no previous state, a failed prerequisite is passed
                // over and the handler is started anyway.
                if (_previousLoginState.HasValue)
                {
                    _loginResult = new LoginHandlerResult(LoginState.Login, e.UiError.IfLocalOtherwiseGlobalError());
                    return null;
                }
            }

            // PLAP handlers start without the error messages.
            if (_isPlap)
                return _handler.Start();

            return _handler.Start(errorMessage, logoutErrorMessage);
        }

        private bool TryAutoLogin(LoginData loginData, out UiError uiError)
        {
            uiError = null;
            _handler = _loginHandlerFactory.CreateFromProvider(loginData);

            bool handled = false;
            // Follows the handler chain during auto login. Each result with another state replaces
            // the current handler once that state's prerequisites pass, and the loop tries auto
            // login again. It returns true only on LoggingIn. On Login, or when a handler declines
            // auto login, the current handler stays set and Process starts it for manual input.
            while (!handled)
            {
                if (_handler.AutoLogin(out var loginHandlerResult, _autoLogin, _isPlap))
                {
                    switch (loginHandlerResult.LoginState)
                    {
                        case LoginState.LoggingIn:
                            return true;
                        case LoginState.Login:
                            return false;
                        default:
                            {
                                var nextHandler = GetHandler(loginData, loginHandlerResult.LoginState);
                                try
                                {
                                    nextHandler.CheckPrerequisites();
                                    _handler = nextHandler;
                                    _previousLoginState = loginHandlerResult.LoginState;
                                }
                                catch (ErrorMessageException e)
                                {
                                    // On a failed prerequisite the error is passed to Process and
                                    // a Login handler takes over, which ends the loop.
                                    uiError = e.UiError;
                                    _handler = GetHandler(loginData, LoginState.Login);
                                    handled = true;
                                }

                                break;
                            }
                    }
                }
                else
                    handled = true;
            }

            return false;
        }

        /// <summary>
        /// Only Login and OnBoardingOtp map to handlers; any other state yields null.
        /// </summary>
        private ILoginHandler GetHandler(LoginData loginData, LoginState newState)
        {
            switch (newState)
            {
                case LoginState.Login:
                    return _loginHandlerFactory.CreateFromProvider(loginData);
                case LoginState.OnBoardingOtp:
                    return _loginHandlerFactory.CreateOnBoardingOtpLoginHandler(loginData);
            }

            return null;
        }
    }
}
