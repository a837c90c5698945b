/*
 * Handles username and password sign-in: the provider holds Credentials and copies the username
 * and password directly into the LoginContract. Credentials and the UI-action flag are marked
 * NonSerialized, so after binary serialization they come back as null and false. The type, the
 * RememberMe flag and the base members survive. CredentialHandler toggles RequireUiAction around a
 * password-renewal prompt.
 */
using System;
using System.Runtime.Serialization;

using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.IdentityProviders
{
    [Serializable]
    [DataContract]
    public class CredentialProvider : IdentityProvider, IRememberMe
    {
        /// <summary>
        /// Plain field, so BinaryFormatter stores it, unlike the two NonSerialized fields below.
        /// </summary>
        private bool _rememberMe;

        /// <summary>
        /// Excluded from binary serialization, so stored provider bytes hold no password. A
        /// deserialized provider has null Credentials until they are assigned again.
        /// </summary>
        [NonSerialized]
        private Credentials _credentials;

        /// <summary>
        /// Also not serialized, so a deserialized provider reports false until a handler sets it.
        /// </summary>
        [NonSerialized]
        private bool _requireUIAction;

        public override string AuthenticationFailureMessage => DisplayMessages.InvalidPassword;

        #region Serialization members

        [DataMember(Name = "type")]
        public override string Type => "CredentialProvider";

        [DataMember(Name = "rememberMe")]
        public bool RememberMe
        {
            get => _rememberMe;
            set => _rememberMe = value;
        }
        #endregion

        public Credentials Credentials
        {
            get => _credentials;
            set => _credentials = value;
        }

        /// <summary>
        /// Unlike the base property, which ignores writes, this one stores the flag.
        /// CredentialHandler sets it true while waiting for a password and false once one is
        /// entered.
        /// </summary>
        public override bool RequireUiAction
        {
            get => _requireUIAction;
            set => _requireUIAction = value;
        }

        public CredentialProvider(string name, string displayName, bool rememberMe, Credentials credentials) : base(name, displayName)
        {
            RememberMe = rememberMe;
            _credentials = credentials;
        }

        /// <summary>
        /// Needs Credentials to be non-null. The password goes into the contract exactly as held,
        /// with no encoding here.
        /// </summary>
        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            return new LoginContract
            {
                ProviderName = Name,
                Username = Credentials.Username,
                Password = Credentials.Password,
                DeviceId = deviceInfo.DeviceId,
                Platform = deviceInfo.Platform,
                Hostname = deviceInfo.MachineName
            };
        }

        public override ILoginHandler CreateLoginHandler(
            IActionCenterProvider actionCenter, 
            IControllerLoginApi controllerLoginApi, 
            ProviderHandlerFactory providerHandlerFactory, 
            App.Interfaces.ISettingsManager settingsManager, 
            App.Interfaces.ISecureStorage secureStorage, 
            Components.Login.LoginData loginData)
        {
            return new ConnectCredentialsLoginHandler(actionCenter, controllerLoginApi, secureStorage, settingsManager, loginData, this);
        }

        public override ProviderHandler CreateHandler(IActionCenterProvider actionCenter, ProviderHandlerFactory factory)
        {
            return new CredentialHandler(this, actionCenter);
        }

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            // The key is Name and username joined by a hyphen: provider "corp" with user "alice"
            // gives "corp-alice". Credentials must be set.
            return base.CreateDistinguishedOnBoardingCookieKey(Credentials.Username);
        }

        /// <summary>
        /// Only RememberMe is taken over. Credentials stay as they are, and a provider of another
        /// type is ignored.
        /// </summary>
        public override void CopySettings(IdentityProvider from)
        {
            if (from is CredentialProvider provider)
            {
                RememberMe = provider.RememberMe;
            }
        }

        public override string ToString()
        {
            // The Credentials part comes from that type's own ToString.
            return $"RememberMe: {RememberMe}, Credentials: {Credentials}";
        }
    }
}
