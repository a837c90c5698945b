/*
 * Represents SAML sign-in: it holds the redirect URL the browser is sent to and the Base64 SAML
 * response that the handler receives, and puts that response into the LoginContract. SeeOther can
 * replace the redirect URL, and CleanUp or DiscardToken drop the token. The onboarding key comes
 * from the NameID inside the decoded token. Handler creation goes through ProviderHandlerFactory,
 * so a replacement factory decides which SamlHandler is used.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    [Serializable]
    [DataContract]
    public class SamlProvider : IdentityProvider
    {
        public override string AuthenticationFailureMessage => DisplayMessages.SamlFailed;

        #region Serialization members

        [DataMember(Name = "type")]
        public override string Type => "SamlProvider";

        #endregion

        /// <summary>
        /// Not a data-contract member, but binary serialization still stores it with the object's
        /// other fields. SamlHandler sets it, and CreateDistinguishedOnBoardingCookieKey expects
        /// Base64 text.
        /// </summary>
        public string Token { get; set; }

        public string RedirectUrl { get; private set; }

        public SamlProvider(string name, string displayName, string token, string redirectUrl) : base(name, displayName)
        {
            Token = token;
            RedirectUrl = redirectUrl;
        }

        /// <summary>
        /// Has the same effect as DiscardToken.
        /// </summary>
        public void CleanUp()
        {
            Token = null;
        }

        /// <summary>
        /// Always true, since SAML sign-in needs the browser round trip.
        /// </summary>
        public override bool RequireUiAction => true;

        /// <summary>
        /// Replaces the redirect target. SamlHandler opens whatever URL is current when ListenToken
        /// or Retry runs.
        /// </summary>
        public override void SeeOther(string url)
        {
            RedirectUrl = url;
        }

        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            return new LoginContract
            {
                ProviderName = Name,
                SAMLResponse = Token,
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
            return new ConnectSamlLoginHandler(actionCenter, controllerLoginApi, providerHandlerFactory, loginData, this);
        }

        public override ProviderHandler CreateHandler(IActionCenterProvider actionCenter, ProviderHandlerFactory factory)
        {
            // Delegates to the factory, so a factory subclass that overrides CreateSamlHandler
            // decides the handler.
            return factory.CreateSamlHandler(this, actionCenter);
        }

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            // Without a token there is no key, and null is returned rather than an exception.
            if (Token == null)
            {
                return null;
            }

            // A token that is not valid Base64 makes FromBase64String throw FormatException.
            byte[] bytes = Convert.FromBase64String(Token);
            // Accepts any namespace prefix and attributes: <saml2:NameID
            // Format="x">alice</saml2:NameID> yields alice. The leftmost NameID wins, and the
            // non-greedy group stops at the first closing tag.
            Match nameIdMatch = Regex.Match(Encoding.UTF8.GetString(bytes, 0, bytes.Length), @"<(?:[^>]*:)?NameID(?:\s[^>]*)?>(.+?)<\/(?:[^>]*:)?NameID>");
            if (!nameIdMatch.Success)
            {
                // A decodable token without NameID is rejected with ArgumentException instead of
                // producing a key.
                throw new ArgumentException("Missing NameID in SAML token");
            }
            string nameId = nameIdMatch.Groups[1].Value;
            return CreateDistinguishedOnBoardingCookieKey(nameId);
        }

        /// <summary>
        /// Nothing is carried over between SAML providers; token and URL stay as they are.
        /// </summary>
        public override void CopySettings(IdentityProvider from)
        {
        }

        public override void DiscardToken()
        {
            Token = null;
        }

        /// <summary>
        /// Shows #Unknown# when RedirectUrl is null.
        /// </summary>
        public override string ToString() => "RedirectUrl: " + (RedirectUrl ?? "#Unknown#");
    }
}
