/*
 * Data contract for one app entry as received over the control channel; the DataMember names set
 * the serialized keys, independent of the property names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppContract
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }
        
        [DataMember(Name = "appData")]
        public AppDataContract AppData { get; set; }
        
        /// <summary>
        /// May arrive null; the parser then uses an empty remedy list.
        /// </summary>
        [DataMember(Name = "remedies")]
        public List<AppRemedyContract> Remedies { get; set; }
    }
}
