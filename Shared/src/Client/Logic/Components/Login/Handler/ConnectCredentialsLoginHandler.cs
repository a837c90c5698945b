/*
 * Drives username and password sign-in. DefaultActionData prefills the form from secure storage
 * and from the provider's remember-me flag. HandleInput checks the fields, puts new Credentials on
 * the provider and calls the shared Login. StoreSettings then saves or deletes the credentials
 * according to remember-me. Success finishes in LoggingIn, an onboarding OTP reply finishes in
 * OnBoardingOtp once the seed is created, and an error message is put on the action with a request
 * for new input.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class ConnectCredentialsLoginHandler : ConnectLoginHandler<CredentialsLoginAction>
    {
        private readonly IActionCenterProvider _actionCenter;

        private readonly ISecureStorage _secureStorage;
        private readonly ISettingsManager _settingsManager;

        private readonly CredentialProvider _provider;

        public ConnectCredentialsLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISecureStorage secureStorage,
            ISettingsManager settingsManager, LoginData loginData, CredentialProvider provider) : base(actionCenter, controllerLoginApi, loginData)
        {
            _actionCenter = actionCenter;
            _provider = provider;
            _secureStorage = secureStorage;
            _settingsManager = settingsManager;
        }

        protected override void HandleCancel(CredentialsLoginAction action)
        {
        }

        protected override void DefaultActionData(CredentialsLoginAction action)
        {
            action.RememberMe = _provider.RememberMe;

            var credentials = _secureStorage.FetchCredentials();
            // FetchCredentials may return null, in which case both username and password stay
            // null.
            action.Username = credentials?.Username;
            action.Password = credentials?.Password;
            // Taken from LoginData, which LoginLogic sets before each new login from its platform
            // and logout settings.
            action.UseStoredCredentials = LoginData.UseStoredCredentials;
        }

        /// <summary>
        /// A service process always auto-logs in; otherwise the caller must allow it and
        /// remember-me must be on.
        /// </summary>
        protected override bool CanAutoLogin(bool allowAutoLogin) => _settingsManager.IsService || (allowAutoLogin && _provider.RememberMe);

        protected override void RemoveErrorMessages(CredentialsLoginAction action)
        {
        }

        protected override void HandleInput(CredentialsLoginAction action)
        {
            var username = action.Username;
            var password = action.Password;
            // A username is always required, and the password may be empty only when stored
            // credentials are used. For example, UseStoredCredentials true with password ""
            // passes, while UseStoredCredentials false with password "" fails.
            if (string.IsNullOrEmpty(username) || (!action.UseStoredCredentials && string.IsNullOrEmpty(password)))
            {
                Log.Debug("No credentials provided.");
                action.ErrorMessage = new ErrorMessage(new AuthenticationDisplayMessages().AuthenticationFailed);
                RequestNewInput(action);
                return;
            }

            // With stored credentials the password comes from secure storage rather than from the
            // form, and it is null if nothing is stored.
            var actionPassword = action.UseStoredCredentials ? _secureStorage.FetchCredentials()?.Password : password;
            var credentials = new Credentials(username, actionPassword);
            _provider.Credentials = credentials;
            try
            {
                Login();
                // Settings are saved only after Login returns, so a failed login leaves earlier
                // saved credentials untouched.
                StoreSettings(action, credentials);
                Finish(LoginState.LoggingIn);
            }
            catch (OnBoardingOtpException e)
            {
                LoginData.OnBoardingOtpMessage = e.OtpMessage;
                // In the onboarding path the credentials are saved before the seed is created, so
                // they stay saved even if seed creation then fails.
                StoreSettings(action, credentials);
                try
                {
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                    Finish(LoginState.OnBoardingOtp);
                }
                catch (ErrorMessageException eme)
                {
                    action.ErrorMessage = eme.UiError.IfGlobalOtherwiseLocalError();
                    RequestNewInput(action);
                }
            }
            catch (ErrorMessageException e)
            {
                action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                RequestNewInput(action);
            }
        }

        private void StoreSettings(CredentialsLoginAction action, Credentials credentials)
        {
            // A service never persists remember-me, the provider settings or the credentials.
            if (_settingsManager.IsService)
                return;

            _provider.RememberMe = action.RememberMe;
            _actionCenter.AppSettings.Setup.UpdateIdentityProvider(_provider);

            // With remember-me on, the client certificate is stored through the login API together
            // with the credentials. Turning it off deletes any credentials saved before.
            if (action.RememberMe)
            {
                StoreLoginDetails();
                _secureStorage.StoreCredentials(credentials);
            }
            else
            {
                _secureStorage.RemoveCredentials();
            }
        }
    }
}
