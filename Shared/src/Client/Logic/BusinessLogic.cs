/*
 * Runs the client's core state machine as a polling loop: Start calls Process repeatedly, and
 * Process first applies any transition that event handlers have queued in _queuedState, then lets
 * the current IInternalState do its work. The internal Process* methods drive the setup, login,
 * logged-in and disconnecting phases. PrepareState builds the per-session components from the
 * injected factories, and DiscardState releases them. Handlers for events from the action center
 * provider, the token provider and the setup logic mostly set flags or queue a state instead of
 * switching directly, so transitions are applied at the start of the next loop iteration. UI
 * notification is muted and restored around multi-step changes so the consumer sees a single final
 * connection status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Provider;
using Shared.Debug;
using Shared.Client.Vpn;
using Shared.Base.Types;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Profile;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Utility;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Owns the IInternalState machine and the per-session sub-components, and routes events from
    /// the action center provider, the token provider and the setup logic into queued state
    /// changes.
    /// </summary>
    public class BusinessLogic
    {
        /// <summary>
        /// Result of GetConnectedSites: None when no site is connected (including when there are no
        /// sites at all), Partially when some but not all are connected, and All when every site is
        /// connected.
        /// </summary>
        public enum ConnectedSitesStatus
        {
            None,
            Partially,
            All
        }

        /// <summary>
        /// Not readonly because it is created when LoggedInState is prepared and set back to null
        /// when that state is discarded.
        /// </summary>
        private Shared.Client.Logic.Components.Controller.ControllerLogic _controllerLogic;
        private readonly UserActionLogicFactory _userActionLogicFactory;
        private readonly ControllerLogicFactory _controllerLogicFactory;
        private readonly SitesLogicFactory _sitesLogicFactory;
        private readonly SiteStatusProviderFactory _siteStatusProviderFactory;
        private readonly LoginLogicFactory _loginLogicFactory;
        private readonly VpnDriverLogicFactory _vpnDriverLogicFactory;
        private readonly ClientIdleLogicFactory _clientIdleLogicFactory;
        private readonly ClientAppsFactory _clientAppsesFactory;
        private readonly IVersionUpdateLogic _versionUpdateLogic;
        private readonly ITokenProvider _tokenProvider;
        private readonly IActionCenterProvider _actionCenterProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly IPlatformTools _platformTools;
        private readonly SetupLogic _setupLogic;
        private readonly bool _isPlap;

        /// <summary>
        /// Per-session components. They stay null until PrepareState creates them, and
        /// ProcessSubLogic, Status and GetConnectedSites read them without null checks, so those
        /// members are only usable while the components exist.
        /// </summary>
        private Shared.Client.Logic.Components.Login.LoginLogic _loginLogic;
        private Shared.Client.Logic.Components.VpnDriver.VpnDriverLogic _vpnDriverLogic;
        private Shared.Client.Logic.Components.UserAction.UserActionLifeCycleLogic _userActionLifeCycleLogic;
        private Shared.Client.Logic.Components.Sites.SitesLogic _sitesLogic;
        private Shared.Client.Logic.Provider.SiteStatusProvider _siteStatusProvider;
        private Shared.Client.Logic.Components.ClientIdle.IClientIdleLogic _clientIdleLogic;
        private Shared.Client.Logic.Components.ClientApps.ClientAppLogic _clientAppLogic;

        /// <summary>
        /// Read when the login logic is created. HandleOnReady sets it, while Logout and a
        /// constructor call with waitForReady false clear it.
        /// </summary>
        private bool _shouldAutoLogin;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep between loop iterations, taken from the logic
        /// timeout setting.
        /// </summary>
        private readonly int _processLoopWait;
        /// <summary>
        /// Set by Dispose so that a late entitlement update does not start a version update.
        /// </summary>
        private bool _disposing;
        /// <summary>
        /// Last site list sent to the action center. UpdateAvailableSites compares against it to
        /// skip republishing an unchanged list.
        /// </summary>
        private List<Site> _currentSites = new List<Site>();
        /// <summary>
        /// Loop condition for Start. ProcessSetup and ProcessLoggingIn also check it, so a shutdown
        /// request stops them from moving on to the next state.
        /// </summary>
        private bool _keepRunning = true;
        /// <summary>
        /// Recorded by HandleOnLogout. It is passed to the login logic and decides in
        /// ProcessDisconnecting whether the certificate, credentials and remember-me are removed.
        /// </summary>
        private bool _removeCredentialsOnLogout;
        /// <summary>
        /// Set by RefreshConnectionStatus and consumed by the next Process call, so several refresh
        /// requests between iterations produce one push.
        /// </summary>
        private bool _updateConnectionStatus;
        private IInternalState _internalState;
        /// <summary>
        /// Pending transition, applied and cleared at the start of Process. A later handler
        /// overwrites a state queued earlier that has not been applied yet.
        /// </summary>
        private IInternalState _queuedState;
        /// <summary>
        /// Error from the last logout. It is passed to the login logic on the next ProcessLoggingIn
        /// call and then cleared, so it is delivered once.
        /// </summary>
        private ErrorMessage _logoutErrorMessage;

        /// <summary>
        /// Replaced with fresh profile data when LoggingInState is prepared, and set to null when
        /// DisconnectingState is discarded.
        /// </summary>
        private Shared.Client.Logic.Components.Login.LoginData _loginData;

        public LogicStatus Status
        {
            get
            {
                // Only the VPN driver, controller and sites components count toward the overall
                // status.
                var components = new[] 
                {
                    _vpnDriverLogic.Status, 
                    _controllerLogic.Status, 
                    _sitesLogic.Status
                };

                // Folds the statuses so the result stays Idle only while every component is Idle;
                // any other value makes it Working. Example: Idle, Working, Idle gives Idle, then
                // Working, then Working.
                return components.Aggregate(
                    LogicStatus.Idle,
                    (acc, status) =>
                        (new[] {acc, status}.All(s => s == LogicStatus.Idle))
                            ? LogicStatus.Idle
                            : LogicStatus.Working
                );
            }
        }

        /// <summary>
        /// Takes the settings manager, secure storage and platform tools from the AppConfiguration
        /// and forwards everything to the main constructor.
        /// </summary>
        public BusinessLogic(
            LoginLogicFactory loginLogicFactory,
            VpnDriverLogicFactory vpnDriverLogicFactory,
            UserActionLogicFactory userActionLogicFactory,
            ControllerLogicFactory controllerLogicFactory,
            SitesLogicFactory sitesLogicFactory,
            SiteStatusProviderFactory siteStatusProviderFactory,
            ClientIdleLogicFactory clientIdleLogicFactory,
            ClientAppsFactory clientAppsFactory,
            SetupLogic setupLogic,
            AppConfiguration appConfig,
            IVersionUpdateLogic versionUpdateLogic,
            ITokenProvider tokenProvider,
            IActionCenterProvider actionCenterProvider,
            ICertificateProvider certificateProvider,
            ISystemInformationProvider systemInformationProvider,
            bool waitForReady = true,
            bool isPlap = false
        ) : this(loginLogicFactory, vpnDriverLogicFactory, userActionLogicFactory, controllerLogicFactory, sitesLogicFactory, siteStatusProviderFactory, clientIdleLogicFactory, clientAppsFactory, appConfig.SettingsManager, appConfig.SecureStorage, appConfig.PlatformTools, versionUpdateLogic, tokenProvider, actionCenterProvider, certificateProvider, systemInformationProvider, setupLogic, waitForReady, isPlap)
        { }

        public BusinessLogic(
            LoginLogicFactory loginLogicFactory,
            VpnDriverLogicFactory vpnDriverLogicFactory,
            UserActionLogicFactory userActionLogicFactory,
            ControllerLogicFactory controllerLogicFactory,
            SitesLogicFactory sitesLogicFactory,
            SiteStatusProviderFactory siteStatusProviderFactory,
            ClientIdleLogicFactory clientIdleLogicFactory,
            ClientAppsFactory clientAppsFactory,
            ISettingsManager settingsManager,
            ISecureStorage secureStorage,
            IPlatformTools platformTools,
            IVersionUpdateLogic versionUpdateLogic,
            ITokenProvider tokenProvider,
            IActionCenterProvider actionCenterProvider,
            ICertificateProvider certificateProvider,
            ISystemInformationProvider systemInformationProvider,
            SetupLogic setupLogic,
            bool waitForReady = true,
            bool isPlap = false
        )
        {
            _loginLogicFactory = loginLogicFactory;
            _vpnDriverLogicFactory = vpnDriverLogicFactory;
            _userActionLogicFactory = userActionLogicFactory;
            _controllerLogicFactory = controllerLogicFactory;
            _sitesLogicFactory = sitesLogicFactory;
            _siteStatusProviderFactory = siteStatusProviderFactory;
            _clientIdleLogicFactory = clientIdleLogicFactory;
            _clientAppsesFactory = clientAppsFactory;

            _versionUpdateLogic = versionUpdateLogic;
            _tokenProvider = tokenProvider;
            _actionCenterProvider = actionCenterProvider;
            _certificateProvider = certificateProvider;
            _systemInformationProvider = systemInformationProvider;

            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _platformTools = platformTools;

            // Gives UpdateInternalState a current state to call DoTransition on when the initial
            // state is applied at the end of the constructor.
            _internalState = new IdleState(this);
            _loginData = new LoginData { DeviceInfo = systemInformationProvider.DeviceInfo };

           _processLoopWait = _settingsManager.TimeoutSettings.LogicTimeout;

            _setupLogic = setupLogic;
            _isPlap = isPlap;
            // The action center provider gets the setup logic before AppSettings is built from
            // RetrieveSetup.
            _actionCenterProvider.SetupLogic = _setupLogic;
            tokenProvider.OnEntitlementTokensUpdated += TokenProviderOnEntitlementTokenUpdated;
            tokenProvider.OnClaimsTokenUpdated += TokenProviderClaimsTokenUpdated;

            actionCenterProvider.OnShutdown += HandleOnShutdown;
            actionCenterProvider.OnLogout += HandleOnLogout;
            actionCenterProvider.OnReady += HandleOnReady;
            actionCenterProvider.OnWipeData += HandleOnWipeData;
            actionCenterProvider.OnSettingsUpdated += HandleOnSettingsUpdate;
            actionCenterProvider.OnLocaleInvoked += HandleOnLocaleInvoked;
            actionCenterProvider.OnAppShortcutLaunched += HandleAppShortcutLaunched;
            actionCenterProvider.OnCleanUpState += ActionCenterProviderOnCleanUpState;

            // Seeds the UI-facing settings with the stored setup and the persisted AutoStart and
            // AutoSaml flags.
            actionCenterProvider.AppSettings = new AppSettings(_setupLogic.RetrieveSetup())
            {
                AutoStart = settingsManager.AutoStart,
                AutoSaml = settingsManager.AutoSaml,
                ClientType = actionCenterProvider.ClientType
            };

            _setupLogic.OnSetupWillBeUpdated += SetupWillBeUpdated;

            // With waitForReady the logic stays in IdleState until HandleOnReady queues
            // SetupState. Without it, setup starts at once and auto-login is turned off because no
            // ready call supplied that choice.
            IInternalState initState = waitForReady
                ? (IInternalState) new IdleState(this)
                : (IInternalState) new SetupState(this);

            if (!waitForReady)
                _shouldAutoLogin = false;

            UpdateInternalState(initState);
        }

        /// <summary>
        /// A pending setup change restarts the setup flow from any other state by queuing
        /// SetupState, which replaces any transition already queued. It does nothing while setup is
        /// already running.
        /// </summary>
        private void SetupWillBeUpdated()
        {
            if (!(_internalState is SetupState))
                _queuedState = new SetupState(this);
        }

        /// <summary>
        /// Only acts in LoggedInState, where the user action logic exists. It turns the message of
        /// the day and any pending password warning into consumables. Consume is called even when
        /// the list is empty.
        /// </summary>
        private void HandleTokenConsumables(AuthorizationData authorizationData)
        {
            if (!(_internalState is LoggedInState))
                return;

            // Enqueue consumables
            var consumables = new List<IConsumable>();

            if (!String.IsNullOrEmpty(authorizationData.MessageOfTheDay))
                consumables.Add(new MotdConsumable(authorizationData.MessageOfTheDay));

            if (_controllerLogic.PasswordWarning != null)
            {
                // The warning is cleared after being queued, so each warning produces a single
                // consumable.
                consumables.Add(new PasswordWarningConsumable(_controllerLogic.PasswordWarning.Message, _controllerLogic.PasswordWarning.Expires));
                _controllerLogic.ClearPasswordWarning();
            }

            _userActionLifeCycleLogic.Consume(consumables);
        }
        
        /// <summary>
        /// A null update is ignored. Ringfence rules and entitlements are pushed in every state,
        /// consumables only while logged in, and a version update is triggered only for a non-empty
        /// update URL while not disposing.
        /// </summary>
        private void TokenProviderOnEntitlementTokenUpdated(AuthorizationData authorizationData)
        {
            if (authorizationData == null)
                return;
            HandleTokenConsumables(authorizationData);
            _actionCenterProvider.RingfenceRules = authorizationData.RingfenceRules;
            _actionCenterProvider.SiteEntitlements = authorizationData.SiteEntitlements;
            Log.Trace("Client auto-update URL '" + authorizationData.ClientUpdateUrl + "'");
            if (String.IsNullOrEmpty(authorizationData.ClientUpdateUrl))
                return;

            if (_disposing)
            {
                Log.Debug("Skipping auto-update because disposing");
                return;
            }

            Log.Debug("Found client update URL '" + authorizationData.ClientUpdateUrl + "'");
            _versionUpdateLogic.TriggerVersionUpdate(authorizationData.ClientUpdateUrl);
        }

        /// <summary>
        /// Uses the second CN in the token's distinguished name (index 1) as the username. Example:
        /// with CNs ["a", "b", "c"] the username is "b"; with fewer than two it becomes an empty
        /// string.
        /// </summary>
        private void TokenProviderClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            List<string> cnList = DistinguishedNameParsing.GetCns(claimsToken?.Info.DistinguishedName);
            string cn = cnList.Count >= 2 ? cnList[1] : "";
            // Read, modify and write back through the property so the provider's setter receives
            // the updated contract.
            SessionDetailsContract sessionDetailsContract = _actionCenterProvider.SessionDetails;
            sessionDetailsContract.Username = cn;
            _actionCenterProvider.SessionDetails = sessionDetailsContract;
        }

        /// <summary>
        /// Sets _disposing first so that token updates arriving during disposal skip the version
        /// update. It then disposes whichever components exist and stops the loop through Shutdown.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Begin dispose");
            _disposing = true;
            _logoutErrorMessage = null;

            if (_vpnDriverLogic != null)
                _vpnDriverLogic.Dispose();

            if (_controllerLogic != null)
                _controllerLogic.Dispose();

            if (_loginLogic != null)
                _loginLogic.Dispose();

            if (_sitesLogic != null)
                _sitesLogic.Dispose();

            if (_siteStatusProvider != null)
                _siteStatusProvider.Dispose();

            Shutdown();

            _actionCenterProvider.OnLogout -= HandleOnLogout;
            _actionCenterProvider.OnReady -= HandleOnReady;

            Log.Debug("Dispose finished");
        }

        /// <summary>
        /// Resets session-visible data: publishes an empty site list, cleans up the token provider,
        /// empties entitlements and ringfence rules, and unpauses the platform tools.
        /// </summary>
        private void Logout()
        {
            Log.Info("Logging out from gateways and cleaning up.");
            _shouldAutoLogin = false;

            _currentSites.Clear();
            _actionCenterProvider.Sites = _currentSites;

            _tokenProvider.CleanUp();
            _actionCenterProvider.SiteEntitlements = new List<SiteEntitlements>();
            _actionCenterProvider.RingfenceRules = new List<RingfenceRuleContract>();
            _platformTools.Pause = false;
            Log.Info("Logout done.");
        }

        /// <summary>
        /// The loop only checks _keepRunning between iterations, so the current Process call and
        /// its sleep finish before Start returns.
        /// </summary>
        public void Shutdown()
        {
            _keepRunning = false;

            if (_loginLogic != null)
                _loginLogic.Dispose();
        }

        /// <summary>
        /// Blocks the calling thread until Shutdown or a shutdown event clears _keepRunning. Each
        /// iteration passes the seconds elapsed since start to Process.
        /// </summary>
        public void Start()
        {
            Log.Info("Process starting.");
            Log.Info("ApplicationVersion: " + Shared.Utility.Version.ApplicationVersion.Current()?.Version);
            Log.Info("OSVersion: " + System.Environment.OSVersion);
            Log.Info("RuntimeVersion: " + System.Environment.Version);

            while (_keepRunning)
            {
                Time currentTime = Time.GetTimeInSecondsSinceStart();
                Process(currentTime);
                Thread.Sleep(_processLoopWait);
            }
        }

        private void Process(Time currentTime)
        {
            // Applying the queued state first lets the current state's Process see transitions
            // that handlers requested since the last iteration.
            UpdateToQueuedState();
            _internalState.Process(currentTime);
            if (_updateConnectionStatus)
            {
                _actionCenterProvider.ConnectionStatus = _internalState.ConnectionStatus;
                _updateConnectionStatus = false;
            }
        }

        /// <summary>
        /// Builds the components each state needs. Setup only resends the current state when no
        /// setup has been created yet. LoggingInState gets fresh login data from the selected
        /// profile, whose URL and identity provider stay null when no profile is selected.
        /// </summary>
        internal void PrepareState(IInternalState internalState)
        {
            Log.Debug($"Prepare state '{internalState.GetType()}'");

            if ((internalState is SetupState) && !_actionCenterProvider.AppSettings.Setup.Created)
            {
                _actionCenterProvider.SendCurrentState();
            }

            if (internalState is LoggingInState)
            {
                _loginData = new LoginData
                {
                    ControllerUrl = _actionCenterProvider.AppSettings.Setup.SelectedProfile?.ControllerUrl,
                    IdentityProvider = _actionCenterProvider.AppSettings.Setup.SelectedProfile?.IdentityProvider,
                    DeviceInfo = _systemInformationProvider.DeviceInfo
                };
                _loginLogic = _loginLogicFactory.Create(_loginData, _shouldAutoLogin, _isPlap);
            }

            if (internalState is LoggedInState)
            {
                // The order matters here. The site status provider is created first because the
                // VPN driver and the sites logic take it. The user action logic comes before the
                // sites and client-app logic that use it. UpdateSiteConfig runs last, once
                // everything is wired. All of this uses the current _loginData.
                _siteStatusProvider = _siteStatusProviderFactory.Create(_loginData);
                _vpnDriverLogic = _vpnDriverLogicFactory.Create(_siteStatusProvider);
                _vpnDriverLogic.OnVpnDriverSettingsChanged += HandleOnSessionDetailsChanged;

                _userActionLifeCycleLogic = _userActionLogicFactory.Create(_loginData);
                _userActionLifeCycleLogic.Consume(_loginData.Consumables);

                _sitesLogic = _sitesLogicFactory.Create(_siteStatusProvider, _userActionLifeCycleLogic);
                _clientAppLogic = _clientAppsesFactory.Create(_sitesLogic, _userActionLifeCycleLogic);
                // Uses the entitlements most recently pushed to the action center by a token
                // update.
                _clientAppLogic.ParseEntitlementToken(_actionCenterProvider.SiteEntitlements);

                _controllerLogic = _controllerLogicFactory.Create(_loginData);
                _controllerLogic.OnLogout += HandleOnLogout;
                _clientIdleLogic = _clientIdleLogicFactory.Create();
                _clientIdleLogic.OnTrigger += SignOutAfterIdle;

                _siteStatusProvider.UpdateSiteConfig();
            }
        }

        /// <summary>
        /// Copies only the connection flag and the IPv4 and IPv6 addresses from the VPN's details,
        /// so the username set from the claims token is kept.
        /// </summary>
        private void HandleOnSessionDetailsChanged(SessionDetailsContract vpnSessionDetails)
        {
           SessionDetailsContract sessionDetails = _actionCenterProvider.SessionDetails;
            sessionDetails.Connected = vpnSessionDetails.Connected;
            sessionDetails.Ip4 = vpnSessionDetails.Ip4;
            sessionDetails.Ip6 = vpnSessionDetails.Ip6;
            _actionCenterProvider.SessionDetails = sessionDetails;
        }

        /// <summary>
        /// Leaving LoggedInState releases the controller, user action and idle logic. The VPN
        /// driver, site status provider, sites and client-app logic live on until
        /// DisconnectingState is discarded, which also drops the login data. The login logic is
        /// only dereferenced here, not disposed.
        /// </summary>
        internal void DiscardState(IInternalState internalState)
        {
            Log.Debug($"Discard state '{internalState.GetType()}'");
            if (internalState is LoggingInState)
            {
                _loginLogic = null;
            }

            if (internalState is LoggedInState)
            {
                _vpnDriverLogic.OnVpnDriverSettingsChanged -= HandleOnSessionDetailsChanged;

                _userActionLifeCycleLogic = null;

                _controllerLogic.OnLogout -= HandleOnLogout;
                _controllerLogic.Dispose();
                _controllerLogic = null;

                _clientIdleLogic.OnTrigger -= SignOutAfterIdle;
                _clientIdleLogic = null;
            }

            if (internalState is DisconnectingState)
            {
                _vpnDriverLogic.Dispose();
                _vpnDriverLogic = null;

                _siteStatusProvider.Dispose();
                _siteStatusProvider = null;

                _sitesLogic.Dispose();
                _sitesLogic = null;

                _clientAppLogic.Dispose();
                _clientAppLogic = null;

                _loginData = null;
            }
        }

        /// <summary>
        /// Does nothing while the platform tools report that the logic should not run. Otherwise it
        /// runs idle detection, user actions, the controller, the VPN driver, site synchronization
        /// and client apps in that order, then publishes the resulting site list.
        /// </summary>
        internal void ProcessSubLogic(Time currentTime)
        {
            if (!_platformTools.ShouldIBeRunning)
                return;

            _clientIdleLogic.Process(currentTime);
            _userActionLifeCycleLogic.Process();
            _controllerLogic.Process(currentTime);
            ProcessVpnDriver(currentTime);
            _sitesLogic.SynchronizeSites(_siteStatusProvider.Sites, currentTime);
            _clientAppLogic.Process();

            UpdateAvailableSites();
        }

        /// <summary>
        /// Moves to LoggingInState once the setup logic reports completion, unless a shutdown has
        /// been requested.
        /// </summary>
        public void ProcessSetup(Time currentTime)
        {
            bool setupIsCompleted = _setupLogic.Process(currentTime);
            if (!setupIsCompleted || !_keepRunning) return;

            UpdateInternalState(new LoggingInState(this));
        }

        /// <summary>
        /// The login logic receives the error from any preceding logout exactly once. After a
        /// completed login, the state switches without notifying the UI, the VPN driver and
        /// sub-logic run once with notifications muted, the earlier flag is restored even if they
        /// throw, and a single final status is sent.
        /// </summary>
        internal void ProcessLoggingIn(Time currentTime)
        {
            // Try to login, respond eventual error message to UI
            bool loginCompleted = _loginLogic.Process(_logoutErrorMessage, _removeCredentialsOnLogout);
            _logoutErrorMessage = null;

            if (!loginCompleted || !_keepRunning) return;

            UpdateInternalState(new LoggedInState(this, _settingsManager.TimeoutSettings.ConnectingStatusTimeout), false);

            bool wasOn = _actionCenterProvider.ShouldNotifyConsumer;
            _actionCenterProvider.ShouldNotifyConsumer = false;
            try
            {
                ProcessVpnDriver(currentTime);
                ProcessSubLogic(currentTime);
            }
            finally
            {
                _actionCenterProvider.ShouldNotifyConsumer = wasOn;
            }

            NotifyNewState(_internalState);
        }

        /// <summary>
        /// Mutes the UI for the whole teardown and sends the final state once at the end.
        /// </summary>
        internal void ProcessDisconnecting()
        {
            Log.Info("Disconnecting.");
            _actionCenterProvider.ShouldNotifyConsumer = false;
            if (_removeCredentialsOnLogout)
            {
                // Runs before the transition to SetupState, because discarding DisconnectingState
                // sets _loginData to null and ClearLoginSettings reads its controller URL.
                ClearLoginSettings();
                _actionCenterProvider.AppSettings.Setup.ClearRememberMe();
            }

            Logout();
            UpdateInternalState(new SetupState(this));
            _actionCenterProvider.CleanUp();
            _actionCenterProvider.ShouldNotifyConsumer = true;
            _actionCenterProvider.SendCurrentState();
            Log.Debug($"[ProcessLogic: disconnect complete, internalstate '{_internalState}']");
        }

        /// <summary>
        /// An incompatible driver API is only logged and the session continues. A driver
        /// malfunction queues a logout that keeps the credentials and carries the driver's message
        /// as the logout error.
        /// </summary>
        public void ProcessVpnDriver(Time currentTime)
        {
            try
            {
                _vpnDriverLogic.Process(currentTime);
            }
            catch (ApiVersionIncompatibleException vpnDriverIncompatibleException)
            {
                Log.Error("Incompatible TUN driver detected. Details: " + vpnDriverIncompatibleException.Message);

            }
            catch (VpnDriverMalfunctionException vpnDriverMalfunctionException)
            {
                Log.Error("Error in TUN driver. Error: " + vpnDriverMalfunctionException.Message);
                HandleOnLogout(false, new ErrorMessage(vpnDriverMalfunctionException.Message));
            }
        }


        /// <summary>
        /// DisconnectingState first cleans up the action center. The queue is cleared even when
        /// DoTransition rejects the state, so a rejected transition is dropped rather than retried.
        /// </summary>
        private void UpdateToQueuedState()
        {
            if (_queuedState == null) return;

            Log.Debug($"Queued state '{_queuedState}']");
            if (_queuedState is DisconnectingState)
            {
                _actionCenterProvider.CleanUp();
            }
            UpdateInternalState(_queuedState);
            _queuedState = null;
        }

        /// <summary>
        /// A UI connecting while the logic is idle queues setup. A UI connecting in any other state
        /// gets notifications turned back on and receives the current state.
        /// </summary>
        private void HandleOnReady(ReadyParams readyParams)
        {
            Log.Info("UI connected.");
            _shouldAutoLogin = readyParams.AutoLogin;

            if (_internalState is IdleState)
            {
                _queuedState = new SetupState(this);
            }
            else
            {
                _actionCenterProvider.ShouldNotifyConsumer = true;
                _actionCenterProvider.SendCurrentState();
            }
        }

        /// <summary>
        /// Re-enables notifications and drops any pending transition, including a queued logout.
        /// </summary>
        private void ActionCenterProviderOnCleanUpState()
        {
            _actionCenterProvider.ShouldNotifyConsumer = true;
            _queuedState = null;
        }

        /// <summary>
        /// Shared by provider logouts, controller logouts, VPN malfunctions and idle sign-out. It
        /// mutes the UI until ProcessDisconnecting unmutes it, and the transition happens on the
        /// next loop iteration.
        /// </summary>
        private void HandleOnLogout(bool removeCredentials, ErrorMessage errorMessage)
        {
            _actionCenterProvider.ShouldNotifyConsumer = false;
            Log.Debug($"Logout request with '{removeCredentials}'");
            _removeCredentialsOnLogout = removeCredentials;
            _queuedState = new DisconnectingState(this);
            _logoutErrorMessage = errorMessage;
        }

        /// <summary>
        /// Same effect as Shutdown: the loop ends after the current iteration and any login logic
        /// is disposed.
        /// </summary>
        private void HandleOnShutdown()
        {
            Log.Debug("Shutdown requested");
            _keepRunning = false;

            if (_loginLogic != null)
                _loginLogic.Dispose();
        }


        private void HandleOnWipeData()
        {
            _secureStorage.Wipe();
            _settingsManager.Wipe();
        }

        /// <summary>
        /// Only the AutoStart and AutoSaml flags from the incoming settings are persisted.
        /// </summary>
        private void HandleOnSettingsUpdate(AppSettings settings)
        {
            _settingsManager.AutoStart = settings.AutoStart;
            _settingsManager.AutoSaml = settings.AutoSaml;
        }

        private void HandleOnLocaleInvoked(string locale)
        {
            Log.Info("Setting locale to " + locale + ".");
            I18NHelper.SetLanguageFromLocale(locale);
        }

        /// <summary>
        /// Deferred: the status is pushed on the next Process call, not here.
        /// </summary>
        public void RefreshConnectionStatus()
        {
            _updateConnectionStatus = true;
        }

        /// <summary>
        /// DoTransition on the current state decides whether the change is allowed. A rejected
        /// change leaves the state as it was and sends nothing. Passing updateUi false lets the
        /// caller send the notification later.
        /// </summary>
        private void UpdateInternalState(IInternalState newState, bool updateUi = true)
        {
            if (!_internalState.DoTransition(newState)) return;

            Log.Debug($"[UpdateInternalState: newLogicState '{newState}', prev '{_internalState}']");
            _internalState = newState;

            if (!updateUi) return;

            NotifyNewState(newState);
        }

        private void NotifyNewState(IInternalState state)
        {
            bool tmp = _actionCenterProvider.ShouldNotifyConsumer; // Capture ShouldNotifyConsumer to avoid that Ui spammer
            // We must set ShouldNotifyConsumer to true otherwise the Ui will never update
            try
            {
                _actionCenterProvider.ShouldNotifyConsumer = true;
                _actionCenterProvider.ConnectionStatus = state.ConnectionStatus;
            }
            catch (Exception)
            {
                // Ignored: Some consumers expect to be connected.
            }

            _actionCenterProvider.ShouldNotifyConsumer = tmp;
        }

        /// <summary>
        /// Requires _loginData to be set, since the certificate is looked up by its controller URL.
        /// </summary>
        private void ClearLoginSettings()
        {
            Log.Info("Removing VPN certificate.");
            _certificateProvider.RemoveClientCertificate(_loginData.ControllerUrl);
            Log.Info("Removing credentials.");
            _secureStorage.RemoveCredentials();
        }

        /// <summary>
        /// Example: three sites with one connected give Partially; an empty site list gives None.
        /// </summary>
        public ConnectedSitesStatus GetConnectedSites()
        {
            var services = _sitesLogic.GetSites(_vpnDriverLogic.SessionDetails.Connected);
            var numConnected = services.Count(service => service.Connected);
            if (numConnected == 0) return ConnectedSitesStatus.None;
            if (numConnected != services.Count) return ConnectedSitesStatus.Partially;
            return ConnectedSitesStatus.All;
        }

        /// <summary>
        /// Adds each site's short name and entitlement count from its entitlement token, using a
        /// null short name and a count of 0 when there is no token. The list is published only when
        /// it differs from the last one, but it is always stored for the next comparison.
        /// </summary>
        private void UpdateAvailableSites()
        {
            var currentSites = _sitesLogic.GetSites(_vpnDriverLogic.SessionDetails.Connected);
            currentSites.ForEach(site =>
            {
                var entitlementToken = _tokenProvider.GetEntitlementToken(site.Name);
                site.ShortName = entitlementToken?.SiteInfo.ShortName;
                site.EntitlementCount = entitlementToken?.SiteEntitlements.Entitlements.Count ?? 0;
            });
            
            if (!Site.AreSitesEqual(currentSites, _currentSites))
            {
                _actionCenterProvider.Sites = currentSites;
            }

            _currentSites = currentSites;
        }

        /// <summary>
        /// Signs out without removing credentials and carries a localized warning as the logout
        /// error.
        /// </summary>
        private void SignOutAfterIdle()
        {
            Log.Info("Signing out after staying idle.");
            HandleOnLogout(false, new ErrorMessage(I18NHelper.Localize("Warning.SignOutAfterIdle")));
        }

        /// <summary>
        /// Only failed launches produce a consumable. The null-conditional call skips it when no
        /// user action logic exists, which is the case outside a logged-in session.
        /// </summary>
        private void HandleAppShortcutLaunched(string uri, string source, bool succeeded)
        {
            if (!succeeded) _userActionLifeCycleLogic?.Consume(new UnsupportedShortcutConsumable(source));
        }
    }
}
