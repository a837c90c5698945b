/*
 * Adapts the shared action center to one Empower UI connection. The constructor subscribes to the
 * action center's change events; each handler turns a change into UI-facing data and re-raises it
 * through this class's own events. UI requests such as locale, auto-start, logout and action
 * activation are forwarded back to the action center. User actions are addressed by string ids
 * resolved through the action center's id map, which is cleared when the status becomes
 * disconnecting. Dispose must be called to detach the handlers; otherwise the action center keeps
 * this instance reachable and keeps invoking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.Vpn;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public class EmpowerActionCenter : IDisposable
    {
        public event ViewActionUpdatedDelegate OnViewActionUpdated;
        public event UserActionsUpdatedDelegate OnUserActionsUpdated;
        public event CurrentViewUpdatedDelegate OnCurrentViewUpdated;
        public event SitesUpdatedDelegate OnSitesUpdated;
        public event AppShortcutsUpdatedDelegate OnAppShortcutsUpdated;
        public event AppSettingsUpdatedDelegate OnAppSettingsUpdated;
        public event SessionDetailsUpdatedDelegate OnSessionDetailsUpdated;
        public event SendStateDelegate OnSendCurrentState;
        public event EntitlementListUpdatedDelegate OnEntitlementListUpdated;

        public SetupLogic SetupLogic => ActionCenter.SetupLogic;

        private IActionCenterConsumer ActionCenter { get; }

        /// <summary>
        /// Returns null when the pending list is null; otherwise returns whatever
        /// FindFirstViewAction picks from the pending actions.
        /// </summary>
        public IViewAction ViewAction
        {
            get
            {
                List<IAction> consumerActions = ActionCenter.GetPendingConsumerActions();

                return consumerActions?.FindFirstViewAction();
            }
        }
        /// <summary>
        /// Read through to the action center on every access; this class caches nothing.
        /// </summary>
        public AppSettings AppSettings => ActionCenter.AppSettings;
        public List<RingfenceRuleContract> RingfenceRules => ActionCenter.RingfenceRules;

        /// <summary>
        /// Worked out on every read from the current connection status, the setup and the pending
        /// view action.
        /// </summary>
        public ModelViewType CurrentView => ConnectionStatusToViewParser.Parse(ActionCenter.ConnectionStatus, AppSettings.Setup, ViewAction);

        public EmpowerActionCenter(IActionCenterConsumer actionCenter)
        {
            ActionCenter = actionCenter;
            ActionCenter.OnPendingConsumerActionsUpdated += ViewActionUpdated;
            // Both handlers listen to the same pending-actions event, so one change raises both
            // the view-action event and the user-actions event.
            ActionCenter.OnPendingConsumerActionsUpdated += UserActionsUpdated;
            ActionCenter.OnConnectionStatus += CurrentViewUpdated;
            ActionCenter.OnSitesUpdated += SitesUpdated;
            // The action center's request for the current state is answered by SendState, which
            // builds a full snapshot and raises it.
            ActionCenter.OnSendCurrentState += SendState;
            ActionCenter.OnAppShortcutsUpdated += AppShortcutsUpdated;
            ActionCenter.OnSessionDetailsChanged += SessionDetailsUpdated;
            ActionCenter.OnEntitlementTokenUpdated += HandleOnEntitlementTokenUpdated;
        }

        public void Dispose()
        {
            // Every handler is removed here, so the action center keeps no reference to this
            // instance after disposal.
            ActionCenter.OnPendingConsumerActionsUpdated -= ViewActionUpdated;
            ActionCenter.OnPendingConsumerActionsUpdated -= UserActionsUpdated;
            ActionCenter.OnConnectionStatus -= CurrentViewUpdated;
            ActionCenter.OnSitesUpdated -= SitesUpdated;
            ActionCenter.OnSendCurrentState -= SendState;
            ActionCenter.OnAppShortcutsUpdated -= AppShortcutsUpdated;
            ActionCenter.OnSessionDetailsChanged -= SessionDetailsUpdated;
            ActionCenter.OnEntitlementTokenUpdated -= HandleOnEntitlementTokenUpdated;
        }

        public void CleanUp()
        {
            // Clearing the map makes every action id issued so far unresolvable, so later
            // GetAction calls with those ids throw.
            ActionCenter.UserActionToId.Clear();
        }

        public void RespondToSetLocale(string locale)
        {
            ActionCenter.SetLocale(locale);
        }

        public void RespondToAutoStart(bool autoStart)
        {
            ActionCenter.SetAutoStart(autoStart);
            // Listeners are notified only after the action center has been asked to apply the
            // change.
            SettingsUpdated();
        }

        public void RespondToAutoSaml(bool autoSaml)
        {
            ActionCenter.SetAutoSaml(autoSaml);
            SettingsUpdated();
        }

        public void RespondToClientUpdate(string id)
        {
            // Throws when the id is unknown (from GetAction) or names an action of another type. A
            // matching action is marked as processing before it is submitted.
            if (!(GetAction(id) is NewClientUpdateAction clientUpdateAction))
                throw new Exception("Could not find clientUpdateAction with id '" + id + "'");

            clientUpdateAction.Processing = true;
            clientUpdateAction.Submit();
        }

        public void RespondToAppTriggered(string id)
        {
            ActionCenter.AppTriggered(id);
        }

        public void RespondAppCanceled()
        {
            ActionCenter.AppCanceled();
        }

        public IUserAction GetAction(string id)
        {
            // An unknown id leaves action null and raises an exception, so callers never get null
            // back.
            ActionCenter.UserActionToId.GetObjectFromId(id, out var action);
            if (action == null)
                throw new Exception("Could not find userAction with id '" + id + "'");
            return action;
        }

        public void ActivateAction(string id)
        {
            GetAction(id).Activate();
        }

        public void DeactivateAction(string id)
        {
            GetAction(id).Deactivate();
        }

        private void SendState()
        {
            // Builds a full snapshot of the state for a single send. AppShortcuts stays null when
            // there is no shortcut store.
            var data = new ModelData(AppSettings)
            {
                View = ConnectionStatusToViewParser.Parse(ActionCenter.ConnectionStatus, AppSettings.Setup, ViewAction),
                SessionDetails = ActionCenter.SessionDetails,
                UserActions = GetUserActions(),
                Sites = ActionCenter.Sites,
                AppShortcuts = ActionCenter.AppShortcutStore?.GetShortcuts().ToList(),
                SiteEntitlements = ActionCenter.SiteEntitlements
            };
            OnSendCurrentState?.Invoke(data);
        }

        private void ViewActionUpdated()
        {
            // Nothing is raised when no view action is pending, so this event never delivers a
            // null view action.
            if(ActionCenter.GetPendingConsumerActions().FindFirstViewAction() == null)
                return;
            OnViewActionUpdated?.Invoke(ViewAction);
        }

        private List<IUserAction> GetUserActions()
        {
            return ActionCenter.GetPendingConsumerActions().GetUserActions();
        }

        private void UserActionsUpdated()
        {
            var userActions = GetUserActions();

            // OTP seed information actions are submitted automatically, each on its own task, and
            // nothing waits for them to finish. The copy into authAction gives each closure its
            // own variable.
            var seedActions = ActionCenter.GetPendingConsumerActions().FindAll(action => action is OtpSeedInformationAction);
            foreach (var seedAction in seedActions)
            {
                var authAction = seedAction;
                new TaskFactory().StartNew(() => { authAction.Submit(); });
            }

            OnUserActionsUpdated?.Invoke(userActions);
        }

        private void CurrentViewUpdated(ConnectionStatus connectionStatus)
        {
            // On disconnecting, action ids are cleared before the new view is published.
            if(connectionStatus == ConnectionStatus.Disconnecting)
                CleanUp();

            var view = ConnectionStatusToViewParser.Parse(connectionStatus, AppSettings.Setup, ViewAction);
            OnCurrentViewUpdated?.Invoke(view);
        }

        private void SitesUpdated()
        {
            var sites = ActionCenter.Sites;
            OnSitesUpdated?.Invoke(sites);
        }

        private void AppShortcutsUpdated(AppShortcutStore appShortcutStore)
        {
            // The shortcut sequence is turned into a list before it is raised.
            OnAppShortcutsUpdated?.Invoke(appShortcutStore.GetShortcuts().ToList());
        }

        private void SettingsUpdated()
        {
            OnAppSettingsUpdated?.Invoke(AppSettings);
        }

        private void SessionDetailsUpdated()
        {
            OnSessionDetailsUpdated?.Invoke(ActionCenter.SessionDetails);
        }

        private void HandleOnEntitlementTokenUpdated()
        {
            OnEntitlementListUpdated?.Invoke(ActionCenter.SiteEntitlements);
        }

        public void Logout()
        {
            // Logout and Disconnect both call Logout with a null first argument; the flag tells a
            // logout (true) apart from a plain disconnect (false).
            ActionCenter.Logout(null, true);
        }

        public void Disconnect()
        {
            ActionCenter.Logout(null, false);
        }

        public void ShutdownClient()
        {
            ActionCenter.Shutdown();
        }

        public void Ready(ReadyParams readyParams)
        {
            ActionCenter.Ready(readyParams);
        }
    }
}
