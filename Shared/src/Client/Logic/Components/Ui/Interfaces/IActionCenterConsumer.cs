/*
 * Read side of the action center for UI consumers: current connection status, sites, ringfence
 * rules, session details, settings, app shortcuts and site entitlements, with events for their
 * changes. Consumers also issue commands back, such as Ready, Logout, Shutdown, preference setters
 * and app trigger or cancel. Pending user-facing actions come from GetPendingConsumerActions
 * together with OnPendingConsumerActionsUpdated, whose delegate is declared in the provider file,
 * and UserActionToId relates user actions to identifiers.
 */
using System.Collections.Generic;
using Shared.Client.Tokens;
using Shared.Client.App;
using Shared.Client.Types;
using Shared.Client.Vpn;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Profile;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// All the different actions the consumers can do. This should be used instead of the DataStore etc.
    /// </summary>
    public delegate void AppCanceledDelegate();
    public delegate void SendCurrentStateDelegate();
    public delegate void ConnectionStatusDelegate(ConnectionStatus status);
    public delegate void SitesUpdatedDelegate();
    public delegate void EntitlementTokenUpdatedDelegate();
    public delegate void SessionDetailsChangedDelegate();
    public delegate void AppShortcutsDelegate(AppShortcutStore appShortcut);
    public delegate void AppSettingsUpdatedDelegate(AppSettings settings);
    public delegate void AppTriggeredDelegate(string id);
    public delegate void CleanUpStateDelegate();
    /// <summary>
    /// Reports a shortcut launch by URI and source along with whether it succeeded.
    /// </summary>
    public delegate void AppShortcutLaunchedDelegate(string uri, string source, bool succeeded);
    public delegate void ConfirmVersionUpdateDelegate();
    public interface IActionCenterConsumer
    {
        /// <summary>
        /// IActionCenterProvider declares setter-only ConnectionStatus, Sites and RingfenceRules,
        /// the write side of these same values.
        /// </summary>
        ConnectionStatus ConnectionStatus { get; }
        List<Site> Sites { get; }
        List<RingfenceRuleContract> RingfenceRules { get; }
        SessionDetailsContract SessionDetails { get; }
        AppSettings AppSettings { get; }
        AppShortcutStore AppShortcutStore { get; }
        List<SiteEntitlements> SiteEntitlements { get; }

        event AppShortcutsDelegate OnAppShortcutsUpdated;
        event ConnectionStatusDelegate OnConnectionStatus;
        event SitesUpdatedDelegate OnSitesUpdated;
        event SessionDetailsChangedDelegate OnSessionDetailsChanged;
        event SendCurrentStateDelegate OnSendCurrentState;
        event EntitlementTokenUpdatedDelegate OnEntitlementTokenUpdated;

        void Ready(ReadyParams readyParams);
        void Logout(Types.ErrorMessage errorMessage = null, bool clearCredentials = true);
        void Shutdown();
        void SetAutoStart(bool autoStart);
        void SetAutoSaml(bool autoSaml);
        void SetDisplayName(string displayName);
        void SetLocale(string locale);
        void AppTriggered(string id);
        void AppCanceled();

        event PendingConsumerActionsUpdatedDelegate OnPendingConsumerActionsUpdated;
        List<IAction> GetPendingConsumerActions();
        BiDirectionalDictionary<ProviderActions.IUserAction> UserActionToId { get; }
        /// <summary>
        /// Getter only here; IActionCenterProvider exposes the matching setter-only SetupLogic.
        /// </summary>
        SetupLogic SetupLogic { get;}
    }
}
