/*
 * Builds login handlers from shared services it receives once at construction. CreateFromProvider
 * hands the choice to the identity provider in the login data and passes most of the held services
 * along. CreateOnBoardingOtpLoginHandler instead picks an on-boarding handler by the runtime type
 * of the on-boarding seed. The FIDO2 communication service is only passed to the FIDO2 on-boarding
 * handler.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler.Factory
{
    public class LoginHandlerFactory
    {
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private readonly IFIDO2Communication _fido2Communication;

        public LoginHandlerFactory(
            ProviderHandlerFactory providerHandlerFactory,
            ISettingsManager settingsManager,
            ISecureStorage secureStorage,
            ActionCenter actionCenter,
            ControllerLoginApi controllerLoginApi,
            IFIDO2Communication fido2Communication
        ) {
            _providerHandlerFactory = providerHandlerFactory;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
            _fido2Communication = fido2Communication;
        }

        public ILoginHandler CreateFromProvider(LoginData loginData)
        {
            // The provider decides which concrete handler to build; the FIDO2 service is not
            // passed on this path.
            return loginData.IdentityProvider.CreateLoginHandler(_actionCenter, _controllerLoginApi,
                _providerHandlerFactory, _settingsManager, _secureStorage, loginData);
        }

        public ConnectLoginHandler<OnBoardingOtpAction> CreateOnBoardingOtpLoginHandler(LoginData loginData)
        {
            // The type checks run in order: a push seed first, then a FIDO2 seed. Any other seed,
            // including null, falls through to the plain handler that validates a typed code.
            if (loginData.OnBoardingOtpSeed is PushOtp)
            {
                return new OnBoardingOtpPushLoginHandler(_actionCenter, _controllerLoginApi, loginData);
            }
            if (loginData.OnBoardingOtpSeed is FIDO2Otp)
            {
                return new OnBoardingOtpFIDO2LoginHandler(_actionCenter, _controllerLoginApi, _fido2Communication, loginData);
            }
            return new OnBoardingOtpLoginHandler(_actionCenter, _controllerLoginApi, loginData);
        }
    }
}
