/*
 * Holds the state the Empower views are built from: the current view type, session details,
 * pending user actions, sites, app shortcuts and per-site entitlements, with each list starting
 * empty rather than null. IsLoggedIn returns true for the four connection view types and false for
 * Login and for every other value.
 */
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Tokens;
using Shared.Client.Vpn;
using SessionDetailsContract = Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts.SessionDetailsContract;

namespace Shared.Client.App.Connection.LiveApps.Empower.Types
{
    public class ModelData
    {
        public AppSettings AppSettings { get; }

        /// <summary>
        /// ViewContractParser switches on this value to decide which contract to build.
        /// </summary>
        public ModelViewType View;

        public SessionDetailsContract SessionDetails = new SessionDetailsContract();

        public List<IUserAction> UserActions = new List<IUserAction>();

        public List<Site> Sites = new List<Site>();

        public List<AppShortcut> AppShortcuts = new List<AppShortcut>();

        public List<SiteEntitlements> SiteEntitlements = new List<SiteEntitlements>();

        public ModelData(AppSettings appSettings)
        {
            AppSettings = appSettings;
        }

        public static bool IsLoggedIn(ModelViewType type)
        {
            switch (type)
            {
                case ModelViewType.Connecting:
                case ModelViewType.Connected:
                case ModelViewType.NoneConnected:
                case ModelViewType.PartiallyConnected:
                {
                    return true;
                }
                case ModelViewType.Login:
                {
                    return false;
                }
            }

            // Any enum value not listed in the switch ends here, so a view type missing from the
            // switch counts as logged out.
            return false;
        }
    }
}
