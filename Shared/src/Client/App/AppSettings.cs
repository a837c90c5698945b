/*
 * Holds client settings: the auto-start flag, the auto-SAML flag and the client type can change,
 * while Setup is fixed at construction. ToString puts the flags, client type and the setup's
 * display name on one line.
 */
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Profile;

namespace Shared.Client.App
{
    public class AppSettings
    {
        public bool AutoStart { get; set; }
        public bool AutoSaml { get; set; }
        public ClientType ClientType { get; set; }
        public Setup Setup { get; }

        public AppSettings(Setup setup)
        {
            Setup = setup;
        }

        public override string ToString()
        {
            return $"AutoStart: {AutoStart}, DisplayName: {Setup.DisplayName}, ClientType: {ClientType}";
        }
    }
}
