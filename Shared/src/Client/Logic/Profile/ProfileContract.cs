/*
 * Gives the JSON shape of a stored profile, with fixed key names. The controller URL is stored as
 * a string and the SPA config beside it, and they are recombined into a ControllerUrl on load.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Spa;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Profile
{
    [DataContract]
    public class ProfileContract
    {
        [DataMember(Name = "name")]
        public String Name { get; set; }

        [DataMember(Name="controllerUrl")]
        public String ControllerUrl { get; set; }

        [DataMember(Name="spa")]
        public SpaConfig Spa { get; set; }

        [DataMember(Name = "identityProvider")]
        public IdentityProvider IdentityProvider { get; set; }
    }
}
