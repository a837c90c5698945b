/*
 * Turns a deserialized AppsContract into ClientApp objects, one per dictionary entry. Each entry's
 * key becomes the app id. An entry whose URL fails validation raises InvalidDataException, which
 * Parse catches, so that app is skipped with a warning while the rest are still returned. An
 * unknown status falls back to Available instead of failing, and missing remedies become an empty
 * list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;


namespace Shared.Client.Logic.Components.ClientApps
{
    public static class ClientAppParser
    {
        public static List<ClientApp> Parse(AppsContract appsContract)
        {
            List<ClientApp> apps = new List<ClientApp>();
            
            foreach (var appContract in appsContract.Apps)
            {
                try
                {
                    apps.Add(ParseAppContract(appContract.Key, appContract.Value));
                }
                catch (InvalidDataException e)
                {
                    // Other exception types are not caught here and end the whole parse.
                    Log.Warn($"Skipping App '{appContract.Value.DisplayName}': '{e.Message}'");
                }
            }

            // Returns a fresh list built from the collected apps.
            return new List<ClientApp>(apps);
        }
        
        private static ClientApp ParseAppContract(string id, AppContract contract)
        {
            // The match ignores case, so "available" and "AVAILABLE" both parse; an unmatched or
            // null status is logged and treated as Available.
            if (!System.Enum.TryParse(contract.Status, true, out ClientAppStatus status))
            {
                Log.Warn($"Could not parse incoming app status '{contract.Status}'");

                status = ClientAppStatus.Available;
            }

            List<ClientAppRemedy> remedies = contract.Remedies?.Select(ParseAppRemedyContract).ToList() ?? new List<ClientAppRemedy>();

            return new ClientApp(id, contract.DisplayName, status, ParseAppDataContract(contract.AppData), remedies);
        }

        private static ClientAppData ParseAppDataContract(AppDataContract contract)
        {
            if (contract.Url == null || !Regex.IsMatch(contract.Url, @"^[a-zA-Z][a-zA-Z0-9.+\-]*:[^ ""]*"))
            {
                throw new InvalidDataException($"Failed to validate the incoming URI '{contract.Url}'");
            }

            return new ClientAppData(contract.Url, contract.ColorCode);
        }

        private static ClientAppRemedy ParseAppRemedyContract(AppRemedyContract contract)
        {
            return new ClientAppRemedy(
                contract.Method, contract.Active,
                ParseRemedyParamsContract(contract.Params));
        }

        private static ClientAppRemedyParams ParseRemedyParamsContract(AppRemedyParamsContract contract)
        {
            // The third RemedyProperties argument is always null when built from a contract.
            RemedyProperties remedyProperties = new RemedyProperties(
                contract.ClaimsSuffix,
                contract.ProviderId,
                null);
            
            return new ClientAppRemedyParams(contract.ActionIdentifier, contract.Message, remedyProperties);
        }
    }
}
