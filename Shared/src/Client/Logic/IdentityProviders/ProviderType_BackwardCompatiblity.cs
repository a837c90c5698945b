using System;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// The provider kind that older versions stored inside a serialized identity provider; only
    /// there so that such a provider still deserializes.
    /// </summary>
    [Serializable]
    public enum ProviderType_BackwardCompatiblity
    {
        Credentials,
        Saml,
        Certificate
    }
}
