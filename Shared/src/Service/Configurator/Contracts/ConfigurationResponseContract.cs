/*
 * Overall success flag plus the per-parameter parse results of a configure request.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ConfigurationResponseContract
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }
        
        /// <summary>
        /// With EmitDefaultValue false, results is left out of the serialized output when the list
        /// is null.
        /// </summary>
        [DataMember(Name = "results", EmitDefaultValue = false)]
        public List<ParseResultContract> Results { get; set; }

        public override string ToString()
        {
            return $"{nameof(Success)}: {Success}, {nameof(Results)}: {Results.ToArrayString()}";
        }
    }
}
