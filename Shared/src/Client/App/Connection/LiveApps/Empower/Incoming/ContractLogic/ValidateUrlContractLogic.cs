/*
 * Checks a URL: UrlFormatter validates and formats it and returns a config, and SetupLogic looks
 * for a profile with the same formatted URI and identity provider name. A match returns an
 * ExistingProfileResultContract with that profile's name. An invalid URL returns the
 * UrlException's user-friendly message as a custom error. Otherwise the result is true.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Url;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class ValidateUrlContractLogic : EmpowerContractLogic<UrlContract>
    {
        public ValidateUrlContractLogic(UrlContract contract) : base(contract)
        {
        }
        protected override EmpowerJsonRpcResult Process(UrlContract contract,
            IViewAction viewAction,
            EmpowerActionCenter empowerActionCenter)
        {
            try
            {
                var formattedUri = UrlFormatter.ValidateControllerUrl(contract.Url, out var config);
                var duplicateProfile = empowerActionCenter.SetupLogic.FindProfile(formattedUri, config.IdentityProviderName);
                if (duplicateProfile != null)
                {
                    return EmpowerJsonRpcResult.CreateResult(new ExistingProfileResultContract
                    {
                        Name = duplicateProfile.Name
                    });
                }
            }
            catch (UrlException e)
            {
                Log.Warn("Requested URL is invalid");
                return EmpowerJsonRpcResult.CreateErrorWithCustomMessage(e.UserFriendlyError);
            }

            return EmpowerJsonRpcResult.CreateResult(true);
        }
    }
}
