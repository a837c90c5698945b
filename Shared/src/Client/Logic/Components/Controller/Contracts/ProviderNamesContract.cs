/*
 * Provider list received as a data array, where each entry has a name, a display name, a default
 * flag, a type and a redirect URL.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [CollectionDataContract]
    public class ProviderNamesContract
    {
        [DataMember(Name = "data")]
        public List<ProviderNameObject> Data { get; set; }

        /// <summary>
        /// ToString formats the list through the ToArrayString extension, so Data must be set
        /// before it is called.
        /// </summary>
        public override string ToString()
        {
            return "Data: " + Data.ToArrayString();
        }
    }

    [DataContract]
    public class ProviderNameObject
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Maps the JSON key default; nothing here checks that only one entry in the list carries
        /// it.
        /// </summary>
        [DataMember(Name = "default")]
        public bool Default { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "redirectUrl")]
        public string RedirectUrl { get; set; }

        public override string ToString()
        {
            return "Name: " + Name + ", DisplayName: " + DisplayName + ", Default: " + Default + ", Type: " + Type + ", RedirectUrl " + RedirectUrl;
        }
    }
}
