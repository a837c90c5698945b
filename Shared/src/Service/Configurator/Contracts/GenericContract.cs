/*
 * Reply that carries only a success flag, as ConfigureParser.RemoveConfig returns.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class GenericContract
    {
        [DataMember(Name="success")]
        public bool Success { get; set; }
    }
}
