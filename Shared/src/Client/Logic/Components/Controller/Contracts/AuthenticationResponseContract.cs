/*
 * Carries the controller's reply to a successful authentication. Each member is mapped to the
 * lowercase wire name given in its DataMember attribute. Besides the claims token, the reply holds
 * the on-demand claims the client must gather, checksums of device scripts, an onboarding cookie,
 * DNS settings, session flags and an optional password warning. ToString builds one log line from
 * most of these members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class AuthenticationResponseContract
    {
        [DataMember(Name = "claimsToken")]
        public string ClaimsToken { get; set; }

        [DataMember(Name = "onDemandClaims")]
        public List<OnDemandClaimContract> OnDemandClaims { get; set; }

        [DataMember(Name = "customScriptChecksums")]
        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; set; }

        [DataMember(Name = "onBoardingCookie")]
        public string OnBoardingCookie { get; set; }

        /// <summary>
        /// The DNS lists have private setters, so only deserialization fills them. They stay null
        /// unless the reply sets them, because neither has an initializer.
        /// </summary>
        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; private set; }

        [DataMember(Name = "dnsSearchDomains")]
        public List<string> DnsSearchDomains { get; private set; }

        [DataMember(Name = "fipsEnabled")]
        public bool FipsEnabled { get; set; }

        [DataMember(Name = "blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; }

        [DataMember(Name = "inactivityTimeoutMinutes")]
        public int InactivityTimeoutMinutes { get; set; }

        [DataMember(Name = "passwordWarning")]
        public PasswordWarningContract PasswordWarning { get; set; }

        /// <summary>
        /// Lists are formatted through the ToArrayString extension. OnBoardingCookie,
        /// BlockLocalDnsRequests and PasswordWarning are not written to the line.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ClaimsToken)}: {ClaimsToken}, " +
                   $"{nameof(OnDemandClaims)}: {OnDemandClaims.ToArrayString()}, " +
                   $"{nameof(DeviceScriptChecksums)}: {DeviceScriptChecksums.ToArrayString()}, " +
                   $"{nameof(DnsServers)}: {DnsServers.ToArrayString()}, " +
                   $"{nameof(DnsSearchDomains)}: {DnsSearchDomains.ToArrayString()}, " +
                   $"{nameof(FipsEnabled)} : {FipsEnabled}" +
                   $"InactivityTimeout: {InactivityTimeoutMinutes}";
        }
    }
}
