/*
 * Base for handlers that log in against the controller. It holds the login API and the LoginData
 * shared with LoginLogic, and gives subclasses Login, StoreLoginDetails and
 * InitializeOnBoardingOtpSeed. Login initializes the controller first when it is not ready yet,
 * then logs in using the display messages chosen by the subclass.
 */
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public abstract class ConnectLoginHandler<T> : LoginHandler<T> where T : ILoginAction, new()
    {
        protected readonly IControllerLoginApi LoginApi;
        protected readonly LoginData LoginData;

        private readonly AuthenticationDisplayMessages _displayMessages;

        /// <summary>
        /// Subclasses that pass no messages get the generic AuthenticationDisplayMessages.
        /// </summary>
        protected ConnectLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi loginApi, LoginData loginData) : this(actionCenter,
            loginApi, loginData, new AuthenticationDisplayMessages())
        {
        }

        protected ConnectLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi loginApi, LoginData loginData, AuthenticationDisplayMessages displayMessages) : base(actionCenter)
        {
            LoginApi = loginApi;
            LoginData = loginData;
            _displayMessages = displayMessages;
        }

        protected void Login()
        {
            try
            {
                if (!LoginApi.IsControllerInitialized())
                {
                    // Uses the controller URL and the identity provider's display name from
                    // LoginData, so IdentityProvider must be set here; both out values are
                    // discarded.
                    LoginApi.InitializeController(LoginData.ControllerUrl, null, LoginData.IdentityProvider.DisplayName, out IdentityProvider _, out string _);
                }

                LoginApi.Login(LoginData, _displayMessages);
            }
            catch (OnBoardingOtpException e)
            {
                // The OTP message is put on LoginData before rethrowing, so it is recorded even
                // for a caller that does not copy it itself.
                LoginData.OnBoardingOtpMessage = e.OtpMessage;
                throw;
            }
        }

        protected void StoreLoginDetails() => LoginApi.StoreClientCertificate();

        protected IOtpSeed InitializeOnBoardingOtpSeed() => LoginApi.InitializeOnBoardingOtpSeed();
    }
}
