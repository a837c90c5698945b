/*
 * Wraps the setting reports that ConfigureParser.GetConfig builds, serialized under configs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class StoredConfigurationContract
    {
        [DataMember(Name = "configs")]
        public List<ConfigurationInformationContract> Configs { get; set; }

        public override string ToString()
        {
            return $"Configs: {Configs.ToArrayString()}";
        }
    }
}
