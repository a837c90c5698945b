/*
 * Status reply made of a status string and an optional list of error messages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class StatusContract
    {
        /// <summary>
        /// Left out of the output when null, which ServiceUiHandler.GetLastErrors returns while a
        /// new config is pending or before any errors are recorded.
        /// </summary>
        [DataMember(Name = "errors", EmitDefaultValue = false)]
        public List<string> Errors { get; set; }
        [DataMember(Name = "status")]
        public string Status { get; set; }

        public override string ToString()
        {
            return $"Errors: {Errors.ToArrayString()}, Status: {Status}";
        }
    }
}
