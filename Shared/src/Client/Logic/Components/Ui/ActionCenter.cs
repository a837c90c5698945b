/*
 * Central hub between the login/connection logic and the UI consumer. It holds the client's
 * current sites, entitlements, ringfence rules, session details, shortcuts and connection status,
 * and raises an event whenever one of them is assigned. Consumer calls such as Logout, Shutdown,
 * Ready or SetLocale are forwarded unchanged as events. Providers queue actions that need user
 * input through RequestNewInput and withdraw them through RemoveRequest; the consumer reads them
 * via GetPendingConsumerActions after OnPendingConsumerActionsUpdated fires. Most notifications
 * are suppressed while ShouldNotifyConsumer is false.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.Tokens;
using Shared.Client.Types;
using Debug = Shared.Debug;

namespace Shared.Client.Logic.Components.Ui
{
    public class ActionCenter : IActionCenterConsumer, IActionCenterProvider, IAppLauncher
    {
        /// <summary>
        /// Backing fields start as empty collections, so the getters return an empty list rather
        /// than null before any data arrives.
        /// </summary>
        private List<Vpn.Site> _sites = new List<Vpn.Site>();
        private List<SiteEntitlements> _siteEntitlements = new List<SiteEntitlements>();
        private List<RingfenceRuleContract> _ringfenceRules = new List<RingfenceRuleContract>();
        private SessionDetailsContract _sessionDetails = new SessionDetailsContract();
        /// <summary>
        /// Pending actions in insertion order; they are matched by List.Contains, which uses the
        /// actions' equality.
        /// </summary>
        private readonly List<IAction> _actions;
        private readonly IShortcutHandler _shortcutHandler;
        /// <summary>
        /// Maps user actions to their Id so they can be looked up in either direction; entries are
        /// added in AddAction.
        /// </summary>
        public BiDirectionalDictionary<ProviderActions.IUserAction> UserActionToId { get; } = new BiDirectionalDictionary<ProviderActions.IUserAction>();

        private SetupLogic _setupLogic;
        private ConnectionStatus _status;
        private AppShortcutStore _appShortcutStore;

        public event AppShortcutsDelegate OnAppShortcutsUpdated;

        public event PendingConsumerActionsUpdatedDelegate OnPendingConsumerActionsUpdated;

        public event ConnectionStatusDelegate OnConnectionStatus;

        public event SitesUpdatedDelegate OnSitesUpdated;

        public event EntitlementTokenUpdatedDelegate OnEntitlementTokenUpdated;

        public event AppSettingsUpdatedDelegate OnSettingsUpdated;

        public event LocaleInvokedDelegate OnLocaleInvoked;

        public event CleanUpStateDelegate OnCleanUpState;

        public event SessionDetailsChangedDelegate OnSessionDetailsChanged;

        public event SendCurrentStateDelegate OnSendCurrentState;

        public event AppTriggeredDelegate OnAppTriggered;

        public event AppCanceledDelegate OnAppCanceled;

        public event ShutdownDelegate OnShutdown;

        public event LogoutDelegate OnLogout;

        public event ReadyDelegate OnReady;

        public event WipeDataDelegate OnWipeData;

        public event AppShortcutLaunchedDelegate OnAppShortcutLaunched;

        /// <summary>
        /// Gate checked by every NotifyOn* method below. The AppShortcutStore setter and
        /// OnSendCurrentState ignore it.
        /// </summary>
        public bool ShouldNotifyConsumer { get; set; }

        public AppSettings AppSettings { get; set; }

        public ClientType ClientType { get; }

        public SetupLogic SetupLogic
        {
            get => _setupLogic;
            set
            {
                // The handler is detached from the previous SetupLogic before the new one is
                // attached, so replacing it never leaves SendCurrentState subscribed twice.
                if (_setupLogic != null)
                {
                    _setupLogic.OnSetupUpdated -= SendCurrentState;
                }

                _setupLogic = value;

                _setupLogic.OnSetupUpdated += SendCurrentState;
            }
        }

        public ConnectionStatus ConnectionStatus
        {
            get => _status;
            set
            {
                // Assigning the same status again returns early, so the consumer sees one event
                // per actual change.
                if (_status == value)
                {
                    return;
                }

                Debug.Log.Debug($"New connection status '{value}'");
                _status = value;
                NotifyOnConnectionStatusUpdates(_status);
            }
        }

        public List<Vpn.Site> Sites
        {
            get => _sites;
            // No equality check here: every assignment raises a notification, even when the same
            // list is assigned again.
            set
            {
                _sites = value;
                NotifyOnSitesUpdated();
            }
        }

        public List<SiteEntitlements> SiteEntitlements
        {
            get => _siteEntitlements;
            set
            {
                _siteEntitlements = value;
                NotifyOnEntitlementUpdated();
            }
        }

        public List<RingfenceRuleContract> RingfenceRules
        {
            get => _ringfenceRules;
            // Ringfence rules share the entitlement event with SiteEntitlements, so listeners must
            // re-read both properties.
            set
            {
                _ringfenceRules = value;
                NotifyOnEntitlementUpdated();
            }
        }

        public SessionDetailsContract SessionDetails
        {
            get => _sessionDetails;
            set
            {
                _sessionDetails = value;
                NotifyOnSessionDetailsChanged();
            }
        }

        public AppShortcutStore AppShortcutStore
        {
            get => _appShortcutStore;
            set
            {
                _appShortcutStore = value;

                // Raised directly, without the ShouldNotifyConsumer check that the other setters
                // use.
                OnAppShortcutsUpdated?.Invoke(_appShortcutStore);
            }
        }

        public ActionCenter(IShortcutHandler shortcutHandler, ClientType clientType)
        {
            // Notifications are on by default, so events flow as soon as handlers subscribe.
            ShouldNotifyConsumer = true;

            _actions = new List<IAction>();
            _appShortcutStore = new AppShortcutStore();
            _shortcutHandler = shortcutHandler;
            ClientType = clientType;
        }

        /// <summary>
        /// Also used as the SetupLogic.OnSetupUpdated handler. The pending-actions event is gated
        /// by ShouldNotifyConsumer, but OnSendCurrentState is always raised.
        /// </summary>
        public void SendCurrentState()
        {
            NotifyOnPendingConsumerActionsUpdated();
            OnSendCurrentState?.Invoke();
        }

        public void CleanUp()
        {
            // Resets the field rather than the Sites property, so no OnSitesUpdated event is
            // raised here.
            _sites = new List<Vpn.Site>();

            // Push or FIDO2 tasks of queued OTP actions are cancelled before the list is cleared.
            // This is the last point where the code still holds references to them.
            foreach (var action in _actions)
            {
                (action as ProviderActions.OtpAction)?.StopTask();
            }

            _actions.Clear();

            _appShortcutStore.Clear();
            NotifyOnPendingConsumerActionsUpdated();
        }

        public void CleanState()
        {
            Debug.Log.Debug("Clean state");
            OnCleanUpState?.Invoke();
        }

        public void Logout(ErrorMessage errorMessage = null, bool clearCredentials = true)
        {
            Debug.Log.Debug("[Logout]");
            NotifyOnLogout(clearCredentials, errorMessage);
        }

        public void Shutdown()
        {
            Debug.Log.Debug("[Shutdown]");
            NotifyOnShutdown();
        }

        /// <summary>
        /// This and the setters below dereference AppSettings, so it must be assigned first.
        /// </summary>
        public void ClearProfile()
        {
            AppSettings.Setup.ClearProfile();
        }

        public void WipeData()
        {
            Debug.Log.Debug("[WipeData]");
            NotifyOnWipeData();
        }

        public void Ready(ReadyParams readyParams)
        {
            Debug.Log.Debug("[Ready]");
            NotifyOnReady(readyParams);
        }

        public void SetAutoStart(bool autoStart)
        {
            AppSettings.AutoStart = autoStart;
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetAutoSaml(bool autoSaml)
        {
            AppSettings.AutoSaml = autoSaml;
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetDisplayName(string displayName)
        {
            AppSettings.Setup.UpdateDisplayName(displayName);
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetLocale(string locale)
        {
            OnLocaleInvoked?.Invoke(locale);
        }

        public void AppTriggered(string id)
        {
            OnAppTriggered?.Invoke(id);
        }

        public void AppCanceled()
        {
            OnAppCanceled?.Invoke();
        }

        public List<IAction> GetPendingConsumerActions()
        {
            Debug.Log.Debug("[GetPendingConsumerActions]");
            // Returns a shallow copy, so the caller can iterate or modify it without changing the
            // pending list; the action objects themselves are shared.
            return new List<IAction>(_actions);
        }

        public void Launch(string uri, string source)
        {
            Debug.Log.Info("Launching App with URL '" + uri + "'");
            // The handler's result goes out with the uri and source in OnAppShortcutLaunched, so
            // listeners can see whether the launch worked.
            var result = _shortcutHandler.HandleUrl(uri);
            OnAppShortcutLaunched?.Invoke(uri, source, result);
        }

        public void RequestNewInput(IAction action)
        {
            // An action already queued is not added again, but it is still put back into the
            // waiting state and announced. A repeated request therefore refreshes an existing
            // entry.
            if (!ActionAlreadyExist(action))
            {
                AddAction(action);
            }

            Debug.Log.Debug("[RequestNewInput: RequestNewInput]");
            action.WaitForUserInput();
            NotifyActionUpdated(action);
        }

        public void RemoveRequest(IAction action, bool silent = false)
        {
            Debug.Log.Debug("[CreateActionRequest: ConsumerAction]");
            RemoveAction(action, silent);
        }

        private void NotifyActionUpdated(IAction action)
        {
            if (action != null)
            {
                NotifyOnPendingConsumerActionsUpdated();
            }
        }

        private void AddAction(IAction action)
        {
            // User actions are registered under their Id before queuing; AddObject receives the
            // object and its Id.
            if (action is IUserAction userAction)
            {
                UserActionToId.AddObject(userAction, userAction.Id);
            }

            // At most one client-update action is kept. For example, if one update is queued and a
            // second arrives, the first is removed and only the second stays.
            if (action is NewClientUpdateAction)
            {
                var existingUpdates = _actions.FindAll(a => a is NewClientUpdateAction);

                foreach (var u in existingUpdates)
                {
                    _actions.Remove(u);
                }
            }

            _actions.Add(action);
        }

        private void RemoveAction(IAction action, bool silent = false)
        {
            // Unknown actions are ignored: no Finish call and no notification.
            if (!ActionAlreadyExist(action))
            {
                return;
            }

            try
            {
                _actions.Remove(action);

                // Only renew actions are removed from UserActionToId here; other user actions keep
                // their entry.
                if (action is RenewUserAction renewUserAction)
                {
                    UserActionToId.DeleteObject(renewUserAction);
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                Debug.Log.Warn("Action already removed");
                return;
            }

            // Finish runs only after a successful removal. silent then decides whether the
            // consumer is told.
            action.Finish();

            if (!silent)
            {
                NotifyActionUpdated(action);
            }
        }

        private bool ActionAlreadyExist(IAction action)
        {
            return _actions.Contains(action);
        }

        private void NotifyOnShutdown()
        {
            OnShutdown?.Invoke();
        }

        private void NotifyOnWipeData()
        {
            OnWipeData?.Invoke();
        }

        private void NotifyOnLogout(bool removeCredentials, ErrorMessage errorMessage)
        {
            Debug.Log.Debug("[NotifyOnLogout]");
            OnLogout?.Invoke(removeCredentials, errorMessage);
        }

        private void NotifyOnReady(ReadyParams readyParams)
        {
            Debug.Log.Debug("[NotifyOnReady]");
            OnReady?.Invoke(readyParams);
        }

        /// <summary>
        /// Each NotifyOn* helper below returns early while ShouldNotifyConsumer is false, so those
        /// updates are dropped rather than queued.
        /// </summary>
        private void NotifyOnPendingConsumerActionsUpdated()
        {
            Debug.Log.Trace($"Should notify set to '{ShouldNotifyConsumer}'");

            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("[NotifyOnPendingConsumerActionsUpdated]");
            OnPendingConsumerActionsUpdated?.Invoke();
        }

        private void NotifyOnConnectionStatusUpdates(ConnectionStatus status)
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("[NotifyOnConnectionStatusUpdates]");
            OnConnectionStatus?.Invoke(status);
        }

        private void NotifyOnSitesUpdated()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("[NotifyOnServiceUpdated]");
            OnSitesUpdated?.Invoke();
        }

        private void NotifyOnEntitlementUpdated()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("[NotifyOnEntitlementUpdated]");
            OnEntitlementTokenUpdated?.Invoke();
        }

        private void NotifyOnSessionDetailsChanged()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("NotifyOnVpnServiceSettingsChanged");
            OnSessionDetailsChanged?.Invoke();
        }

        private void NotifyOnSettingsUpdated(AppSettings settings)
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Debug.Log.Debug("[NotifyOnSettingsUpdated]");
            OnSettingsUpdated?.Invoke(settings);
        }
    }
}
