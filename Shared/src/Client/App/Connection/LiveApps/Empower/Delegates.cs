/*
 * Callback signatures for notifying subscribers of updated data: each delegate returns nothing and
 * takes one value. That value is a list for shortcuts, entitlements, sites and user actions, or a
 * single ModelViewType, ModelData or IViewAction.
 */
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Tokens;
using Shared.Client.Vpn;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public delegate void AppShortcutsUpdatedDelegate(List<AppShortcut> appShortcuts);
    public delegate void CurrentViewUpdatedDelegate(ModelViewType view);
    public delegate void EntitlementListUpdatedDelegate(List<SiteEntitlements> entitlements);
    public delegate void SendStateDelegate(ModelData modelData);
    public delegate void SitesUpdatedDelegate(List<Site> sites);
    public delegate void UserActionsUpdatedDelegate(List<IUserAction> userActions);
    public delegate void ViewActionUpdatedDelegate(IViewAction loginAction);
}
