/*
 * Response body carrying one public key as a string under publicKey.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class PublicKeyContract
    {
        [DataMember(Name = "publicKey")]
        public string PublicKey { get; set; }
    }
}
