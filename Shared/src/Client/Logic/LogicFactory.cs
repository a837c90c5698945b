/*
 * Builds the client logic from the app configuration. The private constructor makes one token
 * provider, one certificate provider, one controller API and one untrusted-claims handler, and
 * gives these same instances to a set of small per-component factories. CreateBusinessLogic passes
 * those factories into a new BusinessLogic. Their Create methods take per-login inputs such as
 * LoginData or a site-status provider. Proxy, Mobile and the public constructor differ only in the
 * VPN driver, version-update logic, provider handler factory and client type they supply.
 */
using System;
using Shared.Service.Interfaces;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Configuration;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Profile;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Gateway.Factory;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Holds the shared sub-factories built once in the constructor. All fields are readonly, so
    /// every BusinessLogic from CreateBusinessLogic gets the same instances.
    /// </summary>
    public class LogicFactory
    {
        private readonly AppConfiguration _appConfig;
        private readonly ActionCenter _actionCenter;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly IVersionUpdateLogic _versionUpdateLogic;
        private readonly SetupLogic _setupLogic;
        private readonly LoginLogicFactory _loginLogicFactory;
        private readonly VpnDriverLogicFactory _vpnDriverLogicFactory;
        private readonly UserActionLogicFactory _userActionLogicFactory;  //user action handling, getting user remedies/credentials.
        private readonly ControllerLogicFactory _controllerLogicFactory;
        private readonly SitesLogicFactory _sitesLogicFactory;
        private readonly SiteStatusProviderFactory _siteStatusProviderFactory;
        private readonly ClientIdleLogicFactory _clientIdleLogicFactory;
        private readonly ClientAppsFactory _clientAppsFactory;

        /// <summary>
        /// Read through _appConfig.SettingsManager on each access rather than cached; the
        /// constructor uses it for its timeout values.
        /// </summary>
        private TimeoutSettings TimeoutSettings { get => _appConfig.SettingsManager.TimeoutSettings; }
        private ISettingsManager SettingsManager { get => _appConfig.SettingsManager; }
        private ISecureStorage SecureStorage { get => _appConfig.SecureStorage; }


        #region factory

        /// <summary>
        /// Lite client with a new ProviderHandlerFactory and the default untrusted-claims handler,
        /// with isAlwaysOnClient left false; the caller supplies the VPN driver directly.
        /// </summary>
        public static LogicFactory Proxy(AppConfiguration appConfig, IVpnDriver vpnDriver, ActionCenter actionCenter, IVersionUpdateLogic versionUpdateLogic)
        {
            return new LogicFactory(appConfig, vpnDriver, actionCenter, versionUpdateLogic, new ProviderHandlerFactory(), ClientType.Lite);
        }

        /// <summary>
        /// Full client that gets a NullVersionUpdateLogic and the caller's ProviderHandlerFactory,
        /// which then reaches the login, user-action and controller factories.
        /// </summary>
        public static LogicFactory Mobile(AppConfiguration appConfig, IVpnDriver vpnDriver, ActionCenter actionCenter, ProviderHandlerFactory providerHandlerFactory)
        {
            return new LogicFactory(appConfig, vpnDriver, actionCenter, new NullVersionUpdateLogic(), providerHandlerFactory, ClientType.Full);
        }

        /// <summary>
        /// Builds a VPN driver that talks over the given pipe factory, then defers to the full
        /// constructor.
        /// </summary>
        /// <param name="untrustedClaimsHandlerFactory">Makes the device claims handler over the logic's token provider, in place of the default one.</param>
        public LogicFactory(AppConfiguration appConfig, ITextCommunicationFactory pipeFactory, ActionCenter actionCenter, IVersionUpdateLogic updateLogic,
            ClientType clientType, bool isAlwaysOnClient = false, Func<ITokenProvider, UntrustedClaimsHandler> untrustedClaimsHandlerFactory = null)
            : this(appConfig, CreateDefaultVpnDriver(pipeFactory, appConfig.PlatformTools), actionCenter, updateLogic, new ProviderHandlerFactory(), clientType, isAlwaysOnClient, untrustedClaimsHandlerFactory)
        { }

        /// <summary>
        /// Construction order matters. The token provider comes first because the claims-handler
        /// factory and the certificate provider take it. The certificate provider and claims
        /// handler feed ControllerApi, ControllerApi feeds ControllerLoginApi, and that in turn
        /// feeds SetupLogic and LoginHandlerFactory.
        /// </summary>
        private LogicFactory(AppConfiguration appConfig, IVpnDriver vpnDriver, ActionCenter actionCenter, IVersionUpdateLogic versionUpdateLogic,
            ProviderHandlerFactory providerHandlerFactory, ClientType clientType, bool isAlwaysOnClient = false,
            Func<ITokenProvider, UntrustedClaimsHandler> untrustedClaimsHandlerFactory = null)
        {
            _appConfig = appConfig;
            _actionCenter = actionCenter;
            _versionUpdateLogic = versionUpdateLogic;

            // One token provider, shared by the certificate provider, both controller APIs, the
            // controller, sites and site-status factories, and every BusinessLogic.
            _tokenProvider = new TokenProvider();

            // Because of the ?. and ?? pair, the default handler is built when no factory is
            // passed or when the factory returns null. Its script timeout and claims update
            // interval come from TimeoutSettings.
            var untrustedClaimsHandler = untrustedClaimsHandlerFactory?.Invoke(_tokenProvider) ?? new UntrustedClaimsHandler(actionCenter, appConfig.SystemInformationProvider, appConfig.DemandClaimProvider,
                appConfig.DeviceScriptHandler, TimeoutSettings.RunScriptTimeout, TimeoutSettings.DeviceClaimsUpdateInterval, clientType);

            _certificateProvider = new CertificateProvider(appConfig.SecureStorage, _tokenProvider);

            // The same ControllerApi is also handed to UserActionLogicFactory as its
            // IRemedyActionHandler.
            var controllerApi = new ControllerApi(SecureStorage, _certificateProvider, _tokenProvider, untrustedClaimsHandler, TimeoutSettings.ConnectionTimeout);
            var controllerLoginApi = new ControllerLoginApi(controllerApi, _certificateProvider, SecureStorage, _tokenProvider);

            // SetupLogic is one instance rather than a factory, so every BusinessLogic built here
            // shares it.
            _setupLogic = new SetupLogic(SettingsManager, SecureStorage, controllerLoginApi);

            var loginHandlerFactory = new LoginHandlerFactory(providerHandlerFactory, appConfig.SettingsManager, appConfig.SecureStorage, actionCenter, controllerLoginApi, appConfig.FIDO2Communication);
            _loginLogicFactory = new LoginLogicFactory(loginHandlerFactory);
            // Every VpnDriverLogic, and through SitesLogicFactory every gateway, talks to this one
            // VPN driver.
            _vpnDriverLogicFactory = new VpnDriverLogicFactory(vpnDriver, _certificateProvider);

            _userActionLogicFactory = new UserActionLogicFactory(actionCenter, controllerApi, untrustedClaimsHandler, providerHandlerFactory, appConfig.FIDO2Communication);

            // SettingsManager.IsService is copied here as a bool, so later setting changes do not
            // reach ControllerLogicFactory or ClientIdleLogicFactory.
            _controllerLogicFactory = new ControllerLogicFactory(SettingsManager.IsService, _appConfig.SystemInformationProvider.DeviceInfo, controllerApi,
                _actionCenter, providerHandlerFactory, _tokenProvider, _certificateProvider);

            // SitesLogicFactory keeps the TimeoutSettings object returned at this moment, unlike
            // the property above, which reads it again on each use.
            _sitesLogicFactory = new SitesLogicFactory(vpnDriver, appConfig.SettingsManager.TimeoutSettings, _tokenProvider, untrustedClaimsHandler, _certificateProvider);
            // isAlwaysOnClient reaches only the site-status providers; Proxy and Mobile leave it
            // false.
            _siteStatusProviderFactory = new SiteStatusProviderFactory(_tokenProvider, _certificateProvider, controllerApi, untrustedClaimsHandler, isAlwaysOnClient);
            _clientIdleLogicFactory = new ClientIdleLogicFactory(SettingsManager.IsService, controllerApi, _appConfig.SystemInformationProvider);

            // ClientAppsFactory keeps only the ActionCenter; its other inputs come with each
            // Create call.
            _clientAppsFactory = new ClientAppsFactory(_actionCenter);
        }
        #endregion

        /// <summary>
        /// Each call builds a new BusinessLogic over the same factories, SetupLogic, token provider
        /// and certificate provider. waitForReady and isPlap pass straight through.
        /// </summary>
        public BusinessLogic CreateBusinessLogic(bool waitForReady = true, bool isPlap = false)
        {
            return new BusinessLogic(_loginLogicFactory, _vpnDriverLogicFactory, _userActionLogicFactory, _controllerLogicFactory, _sitesLogicFactory,
                _siteStatusProviderFactory, _clientIdleLogicFactory, _clientAppsFactory, _setupLogic, _appConfig, _versionUpdateLogic, _tokenProvider, _actionCenter, _certificateProvider, _appConfig.SystemInformationProvider, waitForReady, isPlap);
        }

        #region static

        /// <summary>
        /// Static because the public constructor calls it inside its this(...) initializer, where
        /// no instance exists yet.
        /// </summary>
        private static IVpnDriver CreateDefaultVpnDriver(ITextCommunicationFactory communicationFactory, IPlatformTools platformTools)
        {
            var commToVpnService = new VpnDriverCommunication(new VpnDriverRpcService(), communicationFactory);
            // A pause or resume message from the VPN service sets platformTools.Pause to the
            // received flag.
            commToVpnService.OnPauseOrResumeReceived += (pause) => platformTools.Pause = pause;
            // Any status change clears Pause, whatever the new status is.
            commToVpnService.OnStatusChanged += (status) => platformTools.Pause = false;
            return new Components.VpnDriver.VpnDriver(commToVpnService);
        }

        #endregion
    }

    public class LoginLogicFactory
    {
        private readonly LoginHandlerFactory _loginHandlerFactory;

        public LoginLogicFactory(LoginHandlerFactory loginHandlerFactory)
        {
            _loginHandlerFactory = loginHandlerFactory;
        }

        public LoginLogic Create(LoginData loginData, bool autoLogin, bool keepActionData = false)
        {
            // Each call makes a separate LoginLogic over the shared LoginHandlerFactory for the
            // given login data; keepActionData defaults to false.
            return new LoginLogic(_loginHandlerFactory, loginData, autoLogin, keepActionData);
        }
    }

    public class VpnDriverLogicFactory
    {
        private readonly IVpnDriver _vpnDriver;
        private readonly ICertificateProvider _certificateProvider;

        public VpnDriverLogicFactory(IVpnDriver vpnDriver, ICertificateProvider certificateProvider)
        {
            this._vpnDriver = vpnDriver;
            this._certificateProvider = certificateProvider;
        }

        public VpnDriverLogic Create(ISiteStatusProvider siteStatusProvider)
        {
            // This class has no member named TimeoutSettings, so the name refers to the type. Each
            // VpnDriverLogic therefore gets a new backoff timeout from the static
            // CreateBackoffTimeout.
            return new VpnDriverLogic(_vpnDriver, TimeoutSettings.CreateBackoffTimeout(), siteStatusProvider, _certificateProvider);
        }
    }

    public class UserActionLogicFactory
    {
        private readonly ActionCenter _actionCenter;
        private readonly IRemedyActionHandler _actionHandler;
        private readonly UntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly FIDO2.IFIDO2Communication _fido2Communication;

        public UserActionLogicFactory(ActionCenter actionCenter, IRemedyActionHandler actionHandler, UntrustedClaimsHandler untrustedClaimsHandler,
            ProviderHandlerFactory providerHandlerFactory, FIDO2.IFIDO2Communication fido2Communication)
        {
            _actionCenter = actionCenter;
            _actionHandler = actionHandler;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _providerHandlerFactory = providerHandlerFactory;
            _fido2Communication = fido2Communication;
        }

        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            // Only the identity provider comes from loginData; every other argument is a shared
            // instance captured at construction.
            return new UserActionLifeCycleLogic(loginData.IdentityProvider, _actionCenter, _actionHandler, _untrustedClaimsHandler, _providerHandlerFactory, _fido2Communication);
        }
    }

    public class ClientAppsFactory
    {
        private readonly ActionCenter _actionCenter;

        public ClientAppsFactory(ActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public ClientAppLogic Create(IClientAppSourcesProvider appSourcesProvider, IUserActionInteractionProvider userActionInteractionProvider)
        {
            // The app sources and interaction provider are given per call; only the ActionCenter
            // is shared.
            return new ClientAppLogic(appSourcesProvider, userActionInteractionProvider, _actionCenter);
        }
    }

    public class ControllerLogicFactory
    {
        private readonly bool _isService;
        private readonly DeviceInfo _deviceInfo;
        private readonly ControllerApi _controllerApi;
        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;

        public ControllerLogicFactory(bool isService, DeviceInfo deviceInfo, ControllerApi controllerApi,
            ActionCenter actionCenter, ProviderHandlerFactory providerHandlerFactory, ITokenProvider tokenProvider,
            ICertificateProvider certificateProvider)
        {
            _isService = isService;
            _deviceInfo = deviceInfo;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
        }

        public ControllerLogic Create(LoginData loginData)
        {
            // The controller URL and identity provider come from the login data; the device info
            // and service flag were fixed when the factory was built.
            return new ControllerLogic(_isService, loginData.ControllerUrl, loginData.IdentityProvider, _controllerApi,
                _deviceInfo, _actionCenter, _providerHandlerFactory, _tokenProvider, _certificateProvider);
        }
    }

    public class SitesLogicFactory
    {
        private readonly IVpnDriver _vpnDriver;
        private readonly TimeoutSettings _timeoutSettings;
        private readonly ITokenProvider _tokenProvider;
        private readonly UntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly ICertificateProvider _certificateProvider;

        public SitesLogicFactory(IVpnDriver vpnDriver, TimeoutSettings timeoutSettings, ITokenProvider tokenProvider,
            UntrustedClaimsHandler untrustedClaimsHandler, ICertificateProvider certificateProvider)
        {
            _vpnDriver = vpnDriver;
            _timeoutSettings = timeoutSettings;
            _tokenProvider = tokenProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _certificateProvider = certificateProvider;
        }

        public SitesLogic Create(ISiteStatusProvider siteStatusProvider, IRemedyConsumer remedyConsumer)
        {
            // Each SitesLogic gets a new GatewayLogicFactory. It wraps the shared VPN driver in a
            // text communication factory and binds this call's site-status provider and remedy
            // consumer.
            var gatewayFactory = new GatewayLogicFactory(new VpnDriverTextCommunicationFactory(_vpnDriver), _timeoutSettings,
                _tokenProvider, _untrustedClaimsHandler, _certificateProvider, siteStatusProvider, remedyConsumer);
            // The gateway logout timeout comes from the TimeoutSettings object captured at
            // construction.
            return new SitesLogic(gatewayFactory, _timeoutSettings.GatewayLogoutTimeout);
        }
    }

    public class SiteStatusProviderFactory
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerApi _controllerApi;
        /// <summary>
        /// Held as the interface type, while the other factories hold the concrete
        /// UntrustedClaimsHandler.
        /// </summary>
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly bool _isAlwaysOnClient;

        public SiteStatusProviderFactory(ITokenProvider tokenProvider, ICertificateProvider certificateProvider,
            ControllerApi controllerApi, IUntrustedClaimsHandler untrustedClaimsHandler, bool isAlwaysOnClient)
        {
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
            _controllerApi = controllerApi;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _isAlwaysOnClient = isAlwaysOnClient;
        }

        public SiteStatusProvider Create(LoginData loginData)
        {
            // Each SiteStatusProvider targets the login's controller URL and identity provider and
            // carries the always-on flag fixed at construction.
            return new SiteStatusProvider(loginData.ControllerUrl, loginData.IdentityProvider, _tokenProvider, _certificateProvider,
                _controllerApi, _untrustedClaimsHandler, _isAlwaysOnClient);
        }
    }

    public class ClientIdleLogicFactory
    {
        private readonly bool _isService;
        private readonly ControllerApi _controllerApi;
        private readonly ISystemInformationProvider _systemInformationProvider;

        public ClientIdleLogicFactory(bool isService, ControllerApi controllerApi, ISystemInformationProvider systemInformationProvider)
        {
            _isService = isService;
            _controllerApi = controllerApi;
            _systemInformationProvider = systemInformationProvider;
        }

        public IClientIdleLogic Create()
        {
            //The service does not need the feature, so we never create it
            if (_isService)
            {
                // Callers receive an IClientIdleLogic in both branches, so they need no null
                // check.
                return new NullClientIdleLogic();
            }
            else
            {
                // Outside the service, a ClientIdleLogic is built over the shared controller API
                // and system information provider.
                return new ClientIdleLogic(_controllerApi, _systemInformationProvider);
            }
        }
    }
}
