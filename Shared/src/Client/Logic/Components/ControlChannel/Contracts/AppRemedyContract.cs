/*
 * Data contract for one remedy: its method name, its parameters and whether it is active.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppRemedyContract
    {
        [DataMember(Name = "method")]
        public string Method { get; set; }

        /// <summary>
        /// The parser reads this object's fields directly when building a remedy.
        /// </summary>
        [DataMember(Name = "params")]
        public AppRemedyParamsContract Params { get; set; }

        [DataMember(Name = "active")]
        public bool Active { get; set; }
    }
}
