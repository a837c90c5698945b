using System;
using Shared.Client.Tokens;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http.Header;

namespace Shared.Client.Service
{
    /// <summary>
    /// The client's SAML return point: the identity provider's page posts the SAMLResponse form
    /// here, and the token goes to whoever waits for it.
    /// </summary>
    public class SamlService : IRestServerService
    {
        private readonly bool _autoSaml;

        /// <param name="autoSaml">The browser page closes itself after the login.</param>
        public SamlService(bool autoSaml)
        {
            _autoSaml = autoSaml;
        }

        public event SamlTokenReceived OnSamlTokenReceived;

        public Type PathToType(HttpUri path)
        {
            return typeof(SamlTokenContract);
        }

        public object Execute(string methodName, object contract, HttpHeaderDictionary headers)
        {
            OnSamlTokenReceived?.Invoke((SamlTokenContract)contract);
            var close = _autoSaml ? "<script>window.close();</script>" : string.Empty;
            return $"<html><body><p>Login received. You can close this window.</p>{close}</body></html>";
        }
    }
}
