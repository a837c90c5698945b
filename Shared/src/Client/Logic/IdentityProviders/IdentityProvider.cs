/*
 * Base type for the credential, certificate and SAML sign-in methods; each subclass builds its own
 * LoginContract, login handler and renewal handler. CreateDefaultProviderFromType maps provider
 * type names onto these subclasses. ParseIdentityProvider restores a stored provider from bytes
 * through IdentityProviderSerializer. Name, together with a per-user value, forms the onboarding
 * key built by CreateDistinguishedOnBoardingCookieKey.
 */
using System;
using System.Runtime.Serialization;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders
{
    [Serializable]
    [DataContract]
    public abstract class IdentityProvider
    {
        public abstract string AuthenticationFailureMessage { get; }

        [DataMember(Name = "type")]
        public virtual string Type => "";

        [DataMember(Name = "name")]
        public string Name { get; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; }

        protected IdentityProvider(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public static IdentityProvider CreateDefaultProviderFromType(string name, string displayName, string type, string redirectUrl)
        {
            // Matching is case-insensitive through ToLower, so type must not be null.
            switch (type.ToLower())
            {
                case "radius":
                case "localdatabase":
                case "ldap":
                case "credentials":
                    // All password-style backends share CredentialProvider, starting with
                    // RememberMe off and empty Credentials.
                    return new CredentialProvider(name, displayName, false, new Credentials());
                case "saml":
                    // The token starts null, and redirectUrl is the address SamlHandler later
                    // opens in the browser.
                    return new SamlProvider(name, displayName, null, redirectUrl);
                case "ldapcertificate":
                case "certificate":
                    return new CertificateProvider(name, displayName);
            }

            // Unknown types give null rather than an exception, so callers have to check for null.
            Log.Warn("Unimplemented provider: " + type);
            return null;
        }

        /// <summary>
        /// Default for providers that do not need user input. Writes are ignored unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool RequireUiAction
        {
            get => false;
            set
            {
            }
        }

        public abstract void CopySettings(IdentityProvider from);

        public abstract LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo);
        public abstract ILoginHandler CreateLoginHandler(IActionCenterProvider actionCenter,
                                                         IControllerLoginApi controllerLoginApi,
                                                         ProviderHandlerFactory providerHandlerFactory,
                                                         App.Interfaces.ISettingsManager settingsManager,
                                                         App.Interfaces.ISecureStorage secureStorage,
                                                         LoginData loginData);

        /// <summary>
        /// SamlProvider overrides this to store a new redirect URL; here it does nothing.
        /// </summary>
        public virtual void SeeOther(string url)
        {
        }

        public virtual void DiscardToken()
        {
        }
        
        public abstract ProviderHandler CreateHandler(IActionCenterProvider actionCenter, ProviderHandlerFactory factory);
        public abstract string CreateDistinguishedOnBoardingCookieKey();

        protected string CreateDistinguishedOnBoardingCookieKey(string username)
        {
            // Name and username are joined with a hyphen. A null username leaves just the name
            // followed by a hyphen.
            return Name + "-" + username;
        }

        public static IdentityProvider ParseIdentityProvider(byte[] bytes)
        {
            try
            {
                // Null input is not treated as an error and gives null without logging.
                if (bytes == null)
                {
                    return null;
                }
                return new IdentityProviderSerializer().Deserialize(bytes);
            }
            catch (Exception)
            {
                // Any failure is logged and turned into null, so callers get null both for missing
                // data and for unreadable data.
                Log.Error("Could not parse selected provider");
                return null;
            }
        }
    }
}
