/*
 * Carries the controller's authorization reply: the sites the user may reach, the ring-fence rules
 * with the flag choosing the device ring fence, tamper proofing, a client update URL and a message
 * of the day. ToString lists every member on one line, with lists formatted through ToArrayString.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class AuthorizationResponseContract
    {
        
        [DataMember(Name = "sites")]
        public List<SiteInfoContract> Sites { get; set; }

        /// <summary>
        /// An instance built with new starts with an empty rule list rather than null.
        /// </summary>
        [DataMember(Name = "ringfenceRules")]
        public List<RingfenceRuleContract> RingfenceRules { get; set;} = new List<RingfenceRuleContract>();

        /// <summary>
        /// If true, the device ring fence should be used.
        /// </summary>
        [DataMember(Name = "deviceRingfence")]
        public bool DeviceRingfence { get; set; }

        /// <summary>
        /// Tamper proofing starts enabled for an instance built with new, so turning it off takes
        /// an explicit false.
        /// </summary>
        [DataMember(Name = "tamperProofing")]
        public bool TamperProofing { get; set; } = true;

        [DataMember(Name = "clientUpdateUrl")]
        public string ClientUpdateUrl { get; set; }

        [DataMember(Name = "messageOfTheDay")]
        public string MessageOfTheDay { get; set; }

        public override string ToString()
        {
            return $"{nameof(Sites)}: {Sites.ToArrayString()}, " +
                   $"{nameof(RingfenceRules)}: {RingfenceRules.ToArrayString()}, " +
                   $"{nameof(DeviceRingfence)}: {DeviceRingfence}, " +
                   $"{nameof(TamperProofing)}: {TamperProofing}, " +
                   $"{nameof(ClientUpdateUrl)}: {ClientUpdateUrl}, " +
                   $"{nameof(MessageOfTheDay)}: {MessageOfTheDay}";

        }
    }
}
