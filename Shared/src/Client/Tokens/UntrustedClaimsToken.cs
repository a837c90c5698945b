using System.Collections.Generic;
using Shared.Base.Types;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The claims the client states about its device, sent unsigned. Two tokens are equal when
    /// their claims are, so an unchanged token is not sent again.
    /// </summary>
    public class UntrustedClaimsToken
    {
        private const string ReasonKey = "reason";

        public ComparableDictionary Plain { get; } = new ComparableDictionary(new Dictionary<string, object>());

        public void AddClaim(string name, object value)
        {
            Plain[name] = value;
        }

        public void AddClaims(ComparableDictionary claims)
        {
            foreach (var claim in claims)
            {
                Plain[claim.Key] = claim.Value;
            }
        }

        /// <summary>
        /// Reasons the user gave are kept together under "reason", one per suffix.
        /// </summary>
        public void AddReasonClaim(string suffix, string value)
        {
            if (!(Plain.TryGetValue(ReasonKey, out var reasons) && reasons is ComparableDictionary reasonClaims))
            {
                reasonClaims = new ComparableDictionary(new Dictionary<string, object>());
                Plain[ReasonKey] = reasonClaims;
            }
            reasonClaims[suffix ?? string.Empty] = value;
        }

        public override bool Equals(object obj)
        {
            return obj is UntrustedClaimsToken other && Plain.Equals(other.Plain);
        }

        public override int GetHashCode()
        {
            return Plain.Count;
        }
    }
}
