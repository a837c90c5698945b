/*
 * Report of one stored setting, serialized under the wire names type, value, configured and
 * response.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ConfigurationInformationContract
    {
        [DataMember(Name="type", IsRequired = true)]
        public string Identifier { get; set; }
        /// <summary>
        /// Value and Response default to empty strings, so a report that never sets them serializes
        /// empty values rather than nulls.
        /// </summary>
        [DataMember(Name="value")]
        public string Value { get; set; } = "";
        [DataMember(Name="configured")]
        public bool Configured { get; set; }
        [DataMember(Name="response")]
        public string Response { get; set; } = "";

        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(Value)}: {Value}, {nameof(Configured)}: {Configured}, {nameof(Response)}: {Response}";
        }
    }
}
