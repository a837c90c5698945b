/*
 * Drives SAML sign-in through two flags: action.LoginInProgress, set while a provider handler
 * runs, and _tryProviderLogin, set once that handler has reported back and Login should be
 * retried. HandleInput first tries Login. A see-other reply means a token is needed, so a provider
 * handler is created and RenewToken starts with a callback. The callback sets the retry flag,
 * requests input and asks for processing, so the next HandleInput runs Login again. If that retry
 * still fails, an error is shown and all provider state is cleared. CleanUp and HandleCancel
 * dispose of the provider handler.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class ConnectSamlLoginHandler : ConnectLoginHandler<SamlLoginAction>
    {
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly SamlProvider        _provider;
        private ProviderHandler              _providerHandler;
        /// <summary>
        /// True only between the provider callback and the next HandleInput; it keeps the next pass
        /// from starting another provider flow.
        /// </summary>
        private bool                         _tryProviderLogin;

        public ConnectSamlLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi,
            ProviderHandlerFactory providerHandlerFactory, LoginData loginData, SamlProvider provider) : base(actionCenter, controllerLoginApi, loginData,
            new SamlAuthenticationDisplayMessages())
        {
            _providerHandlerFactory = providerHandlerFactory;
            _provider = provider;
        }

        protected override void HandleCancel(SamlLoginAction action)
        {
            // Cancel acts only while the provider handler runs and has not yet reported back; it
            // disposes of the handler and returns the form to idle.
            if (!(_tryProviderLogin) && action.LoginInProgress)
            {
                CleanProviderHandler();
                action.LoginInProgress = false;
                RequestNewInput(action);
            }
        }

        protected override void DefaultActionData(SamlLoginAction action)
        {
        }

        /// <summary>
        /// Resets both the handler and the retry flag, so a later attempt starts from the first
        /// Login.
        /// </summary>
        protected override void CleanUp()
        {
            _providerHandler?.CleanUp();
            _providerHandler = null;
            _tryProviderLogin = false;
        }

        /// <summary>
        /// Unlike the certificate and credentials handlers, a service process gets no automatic
        /// login here.
        /// </summary>
        protected override bool CanAutoLogin(bool allowAutoLogin) => allowAutoLogin && ActionCenter.AppSettings.AutoSaml;

        protected override void RemoveErrorMessages(SamlLoginAction action)
        {
        }

        protected override void HandleInput(SamlLoginAction action)
        {
            // New input while the provider is still running is treated as a retry: the form
            // returns to idle and the running handler restarts with the same provider. The cast
            // requires the factory to have made a SamlHandler.
            if (action.LoginInProgress && !_tryProviderLogin)
            {
                action.LoginInProgress = false;
                RequestNewInput(action);
                ((SamlHandler) _providerHandler).Retry(_provider);
                return;
            }

            // Login is tried on every pass; ValidateLogin returns true only when it finished the
            // login or switched to onboarding.
            if (!ValidateLogin(action) && !_tryProviderLogin)
            {
                // An error put on the action is shown instead of starting the provider flow; the
                // see-other case leaves no error.
                if (action.ErrorMessage != null)
                {
                    RequestNewInput(action);
                    return;
                }

                action.LoginInProgress = true;
                _providerHandler = _providerHandlerFactory.CreateProviderHandler(ActionCenter, _provider);
                try
                {
                    // The callback runs HandleSamlHandlerInput once the provider has a result.
                    _providerHandler.RenewToken(0, () => HandleSamlHandlerInput(action), false);
                }
                catch (ErrorMessageException eme)
                {
                    // A RenewToken failure is logged and shown, and input is still requested
                    // below.
                    Debug.Log.Warn($"SAML token failed '{eme.Message}'");
                    action.ErrorMessage = eme.UiError.IfGlobalOtherwiseLocalError();
                }

                RequestNewInput(action);
                return;
            }

            // Reaching here with the flag set means the retry after the callback did not finish
            // the login. InternalError is used only when no error was set.
            if (_tryProviderLogin)
            {
                action.LoginInProgress = false;
                _tryProviderLogin = false;
                if (!Ui.Types.ErrorMessage.HasError(action.ErrorMessage))
                    action.ErrorMessage = new Ui.Types.ErrorMessage(DisplayMessages.InternalError);
                
                CleanProviderHandler();
                _provider.CleanUp();
                RequestNewInput(action);
            }
        }

        private void HandleSamlHandlerInput(SamlLoginAction action)
        {
            // Set before input is requested, so the next HandleInput goes to the retry branch.
            _tryProviderLogin = true;
            action.LoginInProgress = false;
            CleanProviderHandler();
            RequestNewInput(action, true);
            RequireProcessing();
        }

        private void CleanProviderHandler()
        {
            _providerHandler?.CleanUp();
            _providerHandler = null;
        }

        private bool ValidateLogin(SamlLoginAction action)
        {
            try
            {
                Login();
                StoreLoginDetails();
                Finish(LoginState.LoggingIn);
                return true;
            }
            catch (Http.Exceptions.HttpSeeOtherException)
            {
                // A see-other reply returns false with no error, which HandleInput reads as the
                // signal to start the provider flow.
                return false;
            }
            catch (OnBoardingOtpException e)
            {
                LoginData.OnBoardingOtpMessage = e.OtpMessage;
                try
                {
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                    Finish(LoginState.OnBoardingOtp);
                    return true;
                }
                catch (ErrorMessageException eme)
                {
                    // These errors use IfLocalOtherwiseGlobalError, while the certificate and
                    // credentials handlers use IfGlobalOtherwiseLocalError.
                    action.ErrorMessage = eme.UiError.IfLocalOtherwiseGlobalError();
                }
            }
            catch (ErrorMessageException e)
            {
                action.ErrorMessage = e.UiError.IfLocalOtherwiseGlobalError();
            }

            return false;
        }
    }
}
