using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// How current a token is; Expiring still works but should be renewed soon.
    /// </summary>
    public enum TokenValidity
    {
        // The token is valid
        Valid,
        
        // The token will expire in a short while
        Expiring,
        
        // The token has expired
        Expired,
        
        // The token needs to update immediately
        NeedsRefresh,

        // There is no token
        Unavailable
    }
    
    /// <summary>
    /// Provider that provides tokens.
    /// </summary>
    public interface ITokenProvider
    {
        /// <summary>
        /// Holds claims and entitlement tokens with their validity, and revocation times per token
        /// id.
        /// </summary>
        event ClaimsTokenUpdated OnClaimsTokenUpdated;
        event EntitlementTokensUpdated OnEntitlementTokensUpdated;

        ClaimsToken ClaimsToken { get; set; }
        AuthorizationData AuthorizationData { get; set; }
        
        TokenValidity EntitlementTokensValidity { get; set; }
        TokenValidity ClaimsTokenValidity { get; set; }

        EntitlementToken GetEntitlementToken(string site);
        /// <summary>
        /// Records the time left for a token id, read back by GetRevocationTime.
        /// </summary>
        void UpdateTokenId(string tokenId, int timeLeft);
        int GetRevocationTime(string tokenId);
        void CleanUp();
    }
}
