/*
 * Describes named ring-fence rules. Each rule holds actions made of action, protocol and direction
 * strings, plus the host, port and type lists they apply to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RingfenceRuleContract
    {
        
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Actions is a public field rather than a property. DataMember maps fields as well, so it
        /// is still read from the wire as "actions".
        /// </summary>
        [DataMember(Name = "actions")]
        public List<RingfenceActionContract> Actions;

    }

    /// <summary>
    /// Every member is an unparsed string or list of strings, so values such as ports are not
    /// validated here.
    /// </summary>
    [DataContract]
    public class RingfenceActionContract
    {

        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "direction")]
        public string Direction { get; set; }

        [DataMember(Name = "hosts")]
        public List<string> Hosts { get; set; }

        [DataMember(Name = "ports")]
        public List<string> Ports { get; set; }

        [DataMember(Name = "types")]
        public List<string> Types { get; set; }
    }
}
