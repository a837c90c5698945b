/*
 * Holds one connection profile, made of a name, a controller URL and an identity provider. It
 * converts the profile to and from the JSON that the setup code keeps in secure storage, going
 * through ProfileContract, and also builds an outgoing contract. ExtractedId derives the storage
 * key from the URL and the provider name but not from Name. So renaming keeps the id, while
 * UpdateIdentityProvider can change it.
 */
using System;
using Newtonsoft.Json;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Extensions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Profile
{
    public class Profile
    {
        public String Name { get; set; }
        public ControllerUrl ControllerUrl { get; }
        public IdentityProvider IdentityProvider { get; private set; }

        public string ExtractedId
        {
            get
            {
                // The URL's hash is multiplied by 397 and XORed with a stable hash of the provider
                // name, and unchecked lets the multiplication wrap instead of throwing. Two
                // profiles with the same URL and provider name get the same id whatever their
                // names.
                unchecked
                {
                    var hash = ControllerUrl.GetHashCode();
                    hash = (hash * 397) ^ StringExtension.GetStableHashCode(IdentityProvider.Name);
                    return hash.ToString();
                }
            }
        }

        public Profile(String name, ControllerUrl controllerUrl, IdentityProvider identityProvider)
        {
            Name = name;
            ControllerUrl = controllerUrl;
            IdentityProvider = identityProvider;
        }

        public void UpdateIdentityProvider(IdentityProvider provider)
        {
            IdentityProvider = provider;
        }

        /// <summary>
        /// new Uri throws ArgumentNullException for a missing URL and UriFormatException, a
        /// FormatException, for a malformed one. The setup code filters for these exception types
        /// when loading.
        /// </summary>
        public static Profile CreateFromJson(String json)
        {
            var config = Serializer.ToObject<ProfileContract>(json, new IdentityProviderConverter());
            var url = new ControllerUrl(new Uri(config.ControllerUrl), config.Spa);
            return new Profile(config.Name, url, config.IdentityProvider);
        }

        public String ToJsonString()
        {
            return Serializer.ToJson(CreateContract(), new IdentityProviderConverter());
        }

        private ProfileContract CreateContract()
        {
            return new ProfileContract
            {
                Name = Name,
                ControllerUrl = ControllerUrl.Url.ToString(),
                Spa = ControllerUrl.Spa,
                IdentityProvider = IdentityProvider
            };
        }

        /// <summary>
        /// Server carries only the host of the controller URL, and IdentityProvider only the
        /// provider's display name.
        /// </summary>
        public App.Connection.LiveApps.Empower.Outgoing.Contracts.ProfileOutgoingContract CreateOutgoingContract()
        {
            return new App.Connection.LiveApps.Empower.Outgoing.Contracts.ProfileOutgoingContract
            {
                Id = this.ExtractedId,
                Name = this.Name,
                Server = this.ControllerUrl.Url.Host,
                IdentityProvider = this.IdentityProvider.DisplayName
            };
        }
    }
}
