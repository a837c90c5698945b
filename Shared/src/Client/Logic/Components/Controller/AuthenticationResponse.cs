using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// The controller's answer to a login, its claims token parsed.
    /// </summary>
    public class AuthenticationResponse
    {
        public AuthenticationResponse(ClaimsToken claimsToken, List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums, string onBoardingCookie, List<string> dnsServers,
            List<string> dnsSearchDomains, bool fipsEnabled, bool blockLocalDnsRequests, PasswordWarningContract passwordWarning,
            int inactivityTimeoutMinutes)
        {
            ClaimsToken = claimsToken;
            OnDemandClaims = onDemandClaims;
            DeviceScriptChecksums = deviceScriptChecksums;
            OnBoardingCookie = onBoardingCookie;
            DnsServers = dnsServers;
            DnsSearchDomains = dnsSearchDomains;
            FipsEnabled = fipsEnabled;
            BlockLocalDnsRequests = blockLocalDnsRequests;
            PasswordWarning = passwordWarning;
            InactivityTimeoutMinutes = inactivityTimeoutMinutes;
        }

        public ClaimsToken ClaimsToken { get; }
        public List<OnDemandClaimContract> OnDemandClaims { get; }
        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; }
        public string OnBoardingCookie { get; }
        public List<string> DnsServers { get; }
        public List<string> DnsSearchDomains { get; }
        public bool FipsEnabled { get; }
        public bool BlockLocalDnsRequests { get; }
        public PasswordWarningContract PasswordWarning { get; }
        public int InactivityTimeoutMinutes { get; }
    }
}
