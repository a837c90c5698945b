namespace Shared.Client.Tokens
{
    /// <summary>
    /// The form the identity provider posts back to the client's SAML return server.
    /// </summary>
    public class SamlTokenContract
    {
        public string SAMLResponse { get; set; }
    }
}
