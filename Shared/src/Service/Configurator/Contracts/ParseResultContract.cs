/*
 * Outcome of one configure parameter: whether it was applied, and a readable message giving either
 * the confirmation or the reason it failed.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ParseResultContract
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }
        
        [DataMember(Name = "response")]
        public string Response { get; set; }

        public override string ToString()
        {
            return $"{nameof(Success)}: {Success}, {nameof(Response)}: {Response}";
        }
    }
}
