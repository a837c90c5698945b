/*
 * Builds the ConnectedDataContract for the connected family of views from a ModelData instance.
 * GetContract maps sites and app shortcuts one to one. It turns user actions into contracts
 * through GetUserActionContracts and CreateContract, lists entitlements only for connected sites,
 * and adds the shared setup contract. CreateContract also changes the action: it clears the
 * fullscreen flag and ErrorMessage after copying them, so a later build of the same action reports
 * Show as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Tokens;
using Shared.Client.Vpn;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    public class ConnectedView
    {
        private readonly EmpowerActionCenter _empowerActionCenter;

        public ConnectedView(EmpowerActionCenter empowerActionCenter)
        {
            _empowerActionCenter = empowerActionCenter;
        }

        private UserActionDataContract CreateContract(IUserAction action)
        {
            // ErrorMessage joins the non-null error messages with " - ". For example, errors "A"
            // and "B" give "A - B", and no errors give an empty string.
            var contract = new UserActionDataContract
            {
                Type = action.Type,
                Message = action.Message,
                Source = action.Source,
                ErrorMessage = string.Join(" - ", action.GetErrorMessages().Where(err => err != null).Select(err => err.Message)),
                Id = action.Id,
                Processing = action.Processing,
                Success = action.ShowSuccessfulCheck,
                Show = action.ShowFullscreen,
            };

            // These are reset after copying so that a fullscreen prompt is shown in one contract
            // only, while the action itself stays in the model for later builds.
            action.ShowFullscreen = false;
            action.ErrorMessage = null;

            // Only the SAML renew and SAML password actions supply a provider name; for any other
            // action ProviderName keeps its default.
            if (action is RenewSamlTokenAction renewSamlTokenAction)
            {
                contract.ProviderName = renewSamlTokenAction.Name;
            }

            if (action is EnterPasswordSamlAction enterPasswordSamlAction)
            {
                contract.ProviderName = enterPasswordSamlAction.Name;
            }

            if (action is OtpAction otpAction)
            {
                // Enrollment data (barcode, secret, URL) is sent only for code-based OTP, not when
                // the action uses FIDO2 or push.
                if (!otpAction.FIDO2 && !otpAction.Push)
                {
                    contract.Barcode = otpAction.Barcode;
                    contract.Secret = otpAction.Secret;
                    contract.OtpUrl = otpAction.OtpUrl;
                }
            }

            if (action is NewClientUpdateAction newClientUpdateAction)
            {
                contract.UpdateState = newClientUpdateAction.UpdateState;

                // The link and the RedHatSeven flag are copied only in the "show-link" state; in
                // any other state only UpdateState is sent.
                if (newClientUpdateAction.UpdateState == "show-link")
                {
                    contract.UpdateLink = newClientUpdateAction.UpdateLink;
                    contract.RedHatSeven = newClientUpdateAction.RedHatSeven;
                }
            }

            if (action is PasswordExpirationAction pwAction)
            {
                // RoundtripKind keeps the timestamp's UTC marker or offset, and the parsed value
                // is converted to UTC before subtracting. Partial days round up: an expiry 1.2
                // days ahead gives "2", and one 2.5 days past gives "-2".
                if (System.DateTime.TryParse(pwAction.ExpirationTimestamp, null, System.Globalization.DateTimeStyles.RoundtripKind, out var utcDate))
                {
                    contract.ExpirationDays = Math.Ceiling((utcDate.ToUniversalTime() - DateTime.UtcNow).TotalDays).ToString();
                }
                else
                {
                    // When the timestamp cannot be parsed, ExpirationDays keeps its default and
                    // only an error is logged.
                    Debug.Log.Error("Could not parse datetime: " + pwAction.ExpirationTimestamp);
                }
            }

            return contract;
        }

        /// <summary>
        /// If any action implements IRenewUserAction, only those actions are returned and all
        /// others are left out of this contract; otherwise every action is mapped. CreateContract
        /// runs only on the returned actions, so the others keep their fullscreen flag and error
        /// message for a later build.
        /// </summary>
        private List<UserActionDataContract> GetUserActionContracts(List<IUserAction> userActions)
        {
            var renewUserActions = userActions.Where(action => action is IRenewUserAction).ToList();

            if (renewUserActions.Count > 0)
            {
                return renewUserActions.Select(CreateContract).ToList();
            }

            return userActions.Select(CreateContract).ToList();
        }

        private List<EntitlementDataContract> GetEntitlementsContracts(
            List<SiteEntitlements> siteEntitlementses,
            List<Site> sites)
        {
            var contracts = new List<EntitlementDataContract>();

            // A null entitlement list yields an empty list, so Entitlements is never null in the
            // contract.
            if (siteEntitlementses == null)
            {
                return contracts;
            }

            // ToList makes a new list before sorting, so the order of the model's own list stays
            // as it was. The sort uses the default comparison of SiteEntitlements.
            siteEntitlementses = siteEntitlementses.ToList();
            siteEntitlementses.Sort();

            // An entry is kept only if a site with the same name exists in sites and is Connected;
            // an entry whose name has no matching site is skipped. The filter is lazy and runs
            // during the foreach below.
            var connectedSites = siteEntitlementses.Where(
                siteEntitlements => sites.Find(site => site.Name == siteEntitlements.Name)?.Connected ?? false);

            foreach (var siteEnt in connectedSites)
            {
                // Unlike the outer list, each site's entitlement list is sorted in place on the
                // model's own object.
                siteEnt.Entitlements.Sort();
                var entitlements = siteEnt.Entitlements.ToList();

                foreach (var entitlement in entitlements)
                {
                    contracts.Add(
                        new EntitlementDataContract
                        {
                            Name = entitlement.Name,
                            Site = siteEnt.Name,
                            Actions = entitlement.Actions.Select(
                                action => new EntitlementActionDataContract
                                {
                                    Action = action.Action,
                                    Hosts = action.Hosts,
                                    Ports = action.Ports,
                                    Subtype = action.Subtype,
                                    Types = action.Types,
                                }).ToList(),
                            Conditions = entitlement.Conditions,
                        });
                }
            }

            return contracts;
        }

        /// <summary>
        /// Maps each part of the model in turn. AppShortcuts stays null if the model's list is
        /// null, while Entitlements is never null.
        /// </summary>
        public ConnectedDataContract GetContract(ModelData model)
        {
            var sites = model.Sites.Select(
                site => new SitesDataContract
                {
                    Name = site.Name,
                    Connected = site.Connected,
                    ShortName = site.ShortName,
                    EntitlementCount = site.EntitlementCount,
                }).ToList();

            var userActions = GetUserActionContracts(model.UserActions);

            var appShortcuts = model.AppShortcuts?.Select(
                shortcut => new AppShortcutDataContract
                {
                    Id = shortcut.Id,
                    Name = shortcut.Name,
                    ColorCode = shortcut.IconColor,
                    IsAvailable = shortcut.IsAvailable,
                }).ToList();

            var entitlements = GetEntitlementsContracts(
                model.SiteEntitlements,
                model.Sites);

            var contract = new ConnectedDataContract
            {
                Sites = sites,
                UserActions = userActions,
                AppShortcuts = appShortcuts,
                Entitlements = entitlements,
                Setup = EmpowerOutgoingContractLogic.CreateSetupContract(_empowerActionCenter),
            };

            return contract;
        }
    }
}
