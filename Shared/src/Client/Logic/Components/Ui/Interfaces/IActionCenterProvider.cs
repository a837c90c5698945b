/*
 * Write side of the action center for states and other logic: setters for status, sites,
 * entitlements, rules, session details, settings and shortcuts, plus events that carry consumer
 * commands such as shutdown, logout, ready, wipe data, settings updates, locale changes, state
 * clean-up and shortcut launches. It extends IAppLauncher, so Launch is available on the same
 * object. RequestNewInput and RemoveRequest manage actions awaiting user input, which consumers
 * read back as pending actions.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Types;
using Shared.Client.Vpn;
using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.App;
using Shared.Client.Tokens;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Profile;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// All the actions a state or other code can do. This should be used instead of the DataStore etc.
    /// </summary>
    public delegate void PendingConsumerActionsUpdatedDelegate();
    public delegate void ShutdownDelegate();
    public delegate void WipeDataDelegate();
    /// <summary>
    /// removeCredentials comes first here, while IActionCenterConsumer.Logout takes the error
    /// message first; keep the argument order straight when passing one to the other.
    /// </summary>
    public delegate void LogoutDelegate(bool removeCredentials, Ui.Types.ErrorMessage errorMessage);
    public delegate void ReadyDelegate(ReadyParams readyParams);
    public delegate void LocaleInvokedDelegate(string locale);
    public delegate void SessionDetailsUpdatedDelegate(SessionDetailsContract sessionDetailsContract);

    
    public interface IActionCenterProvider : IAppLauncher
    {
        event ShutdownDelegate OnShutdown;
        event LogoutDelegate OnLogout;
        event ReadyDelegate OnReady;
        event WipeDataDelegate OnWipeData;
        event AppSettingsUpdatedDelegate OnSettingsUpdated;
        
        event LocaleInvokedDelegate OnLocaleInvoked;
        event CleanUpStateDelegate OnCleanUpState;
        event AppShortcutLaunchedDelegate OnAppShortcutLaunched;

        void SendCurrentState();
        bool ShouldNotifyConsumer { get; set; }
        /// <summary>
        /// Setter-only: ConnectionStatus, Sites and RingfenceRules are written here and read
        /// through IActionCenterConsumer.
        /// </summary>
        ConnectionStatus ConnectionStatus { set; }
        List<Site> Sites { set; }
        List<SiteEntitlements> SiteEntitlements { get; set; }
        List<RingfenceRuleContract> RingfenceRules { set; }
        SessionDetailsContract SessionDetails { get; set; }
        AppSettings AppSettings { get; set; }
        ClientType ClientType { get; }
        AppShortcutStore AppShortcutStore { get; set; }
        void CleanUp();
        void RequestNewInput(IAction action);
        void RemoveRequest(IAction action, bool silent = false);
        BiDirectionalDictionary<ProviderActions.IUserAction> UserActionToId { get; }
        SetupLogic SetupLogic { set; }
    }
}
