/*
 * Extends the REST error body with the supported version range. TranslateControllerHttpBody parses
 * a raw HTTP body into it through the shared JSON serializer.
 */
using System.Runtime.Serialization;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    [DataContract]
    public class ControllerErrorContract : RestErrorContract
    {
        [DataMember(Name = "minSupportedVersion")]
        public int MinSupportedVersion { get; set; }

        [DataMember(Name = "maxSupportedVersion")]
        public int MaxSupportedVersion { get; set; }
        
        public static ControllerErrorContract TranslateControllerHttpBody(string body)
        {
            return Serializer.ToObject<ControllerErrorContract>(body);
        }
    }
}
