/*
 * Holds the current claims token and authorization data with its entitlement tokens, tracks a
 * validity state for each, and raises an event whenever either is assigned. UpdateTokenId matches
 * an incoming id against the claims token first, then the entitlement tokens, and marks validity
 * from the remaining time. A claims-token match also records a revocation deadline, which
 * GetRevocationTime reads once. CleanUp clears the deadlines and assigns null to both tokens,
 * which fires both events.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    public class TokenProvider : ITokenProvider
    {
        private ClaimsToken _claimsToken;
        private AuthorizationData _authorizationData;

        public event EntitlementTokensUpdated OnEntitlementTokensUpdated;
        public event ClaimsTokenUpdated OnClaimsTokenUpdated;

        public TokenValidity EntitlementTokensValidity { get; set; }
        public TokenValidity ClaimsTokenValidity { get; set; }
        /// <summary>
        /// Maps a token id to the local time it is due to be revoked; every access takes a lock on
        /// this dictionary.
        /// </summary>
        private Dictionary<string, DateTime> RevocationTime { get; }

        public ClaimsToken ClaimsToken
        {
            get => _claimsToken;
            set
            {
                // Any assignment resets validity to Valid or Unavailable, replacing a state set by
                // UpdateTokenId; the event fires after the field is stored.
                ClaimsTokenValidity = (value == null)
                    ? TokenValidity.Unavailable
                    : TokenValidity.Valid;
                _claimsToken = value;
                NotifyOnClaimsTokenUpdated(value);
            }
        }

        public AuthorizationData AuthorizationData
        {
            get => _authorizationData;
            set
            {
                // Assigning null, as CleanUp does, marks the entitlement tokens unavailable.
                EntitlementTokensValidity = (value == null)
                    ? TokenValidity.Unavailable
                    : TokenValidity.Valid;
                _authorizationData = value;
                NotifyOnEntitlementTokensUpdated(value);
            }
        }

        public TokenProvider()
        {
            RevocationTime = new Dictionary<string, DateTime>();
        }

        public void CleanUp()
        {
            RevocationTime.Clear();
            ClaimsToken = null;
            AuthorizationData = null;
        }

        /// <summary>
        /// A timeLeft of 0 gives Unavailable, any other value Expired. A claims-token match marks
        /// both validities, an entitlement match only the entitlement validity, and no match only
        /// logs. Example: id "a" matching the claims token with timeLeft 30 stores a deadline 30
        /// seconds ahead and marks both Expired.
        /// </summary>
        public void UpdateTokenId(string tokenId, int timeLeft)
        {
            Log.Debug($"[UpdateTokenId: tokenId '{tokenId}']");
            var validity = timeLeft == 0
                ? TokenValidity.Unavailable
                : TokenValidity.Expired;

            if (CheckIfTokenIdMatchClaimsToken(tokenId))
            {
                StoreRevocationTime(tokenId, timeLeft);
                ClaimsTokenValidity = validity;
                EntitlementTokensValidity = validity;
                return;
            }

            if (CheckIfTokenIdMatchEntitlementToken(tokenId))
            {
                EntitlementTokensValidity = validity;
                return;
            }
            Log.Warn($"[Supply: Got tokenid that didn't match ClaimsToken or EntitlementToken '{tokenId}']");
        }

        /// <summary>
        /// Requires AuthorizationData to be set; returns the first token whose site name matches,
        /// or null.
        /// </summary>
        public EntitlementToken GetEntitlementToken(string site)
        {
            return AuthorizationData.Tokens.Find(token => token.SiteInfo.Name == site);
        }

        private void StoreRevocationTime(string tokenId, int time)
        {
            lock (RevocationTime)
            {
                // The first deadline for an id is kept; later calls with the same id don't move
                // it.
                if (!RevocationTime.ContainsKey(tokenId))
                {
                    var seconds = TimeSpan.FromSeconds(time);
                    var endTime = DateTime.Now + seconds;
                    RevocationTime.Add(tokenId, endTime);
                }
            }
        }

        public int GetRevocationTime(string tokenId)
        {
            lock (RevocationTime)
            {
                // The deadline is removed on read, so a second call for the same id returns 0. The
                // result is whole seconds truncated toward zero and turns negative once the
                // deadline has passed. Example: stored with 45 seconds, read 30 seconds later, it
                // gives about 15.
                if (!RevocationTime.TryGetValue(tokenId, out var time))
                    return 0;

                RevocationTime.Remove(tokenId);
                return (int) (time - DateTime.Now).TotalSeconds;
            }
        }

        private bool CheckIfTokenIdMatchClaimsToken(string tokenId)
        {
            // Without a claims token there is nothing to match.
            if (ClaimsToken == null)
                return false;
            Log.Debug($"[CheckIfTokenIdMatchClaimsToken: incoming tokenId '{tokenId}', current claimsTokenId {ClaimsToken.Info.TokenId}]");
            if (ClaimsToken.Info.TokenId == tokenId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first token whose id matches; null authorization data never matches.
        /// </summary>
        private bool CheckIfTokenIdMatchEntitlementToken(string tokenId)
        {
            if (AuthorizationData == null)
                return false;
            foreach (var entitlementToken in AuthorizationData.Tokens)
            {
                Log.Debug($"[CheckIfTokenIdMatchEntitlementToken: incoming tokenId '{tokenId}', current entitlementTokenId {entitlementToken.TokenInfo.TokenId}]");
                if (entitlementToken.TokenInfo.TokenId == tokenId)
                {
                    return true;
                }
            }
            return false;
        }

        private void NotifyOnClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            OnClaimsTokenUpdated?.Invoke(claimsToken);
        }

        private void NotifyOnEntitlementTokensUpdated(AuthorizationData authorizationData)
        {
            OnEntitlementTokensUpdated?.Invoke(authorizationData);
        }
    }
}
