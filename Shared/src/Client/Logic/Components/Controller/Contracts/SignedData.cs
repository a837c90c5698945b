/*
 * Carries data with its signature and the signing certificate, all as strings. Login and password
 * requests send it.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class SignedData
    {
        [DataMember(Name = "data")]
        public string Data { get; set; }

        [DataMember(Name = "signature")]
        public string Signature { get; set; }

        [DataMember(Name = "certificate")]
        public string Certificate { get; set; }
    }
}
