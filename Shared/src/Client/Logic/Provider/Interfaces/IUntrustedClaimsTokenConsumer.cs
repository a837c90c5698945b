/*
 * Exposes the current untrusted claims token and an event for its updates.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface IUntrustedClaimsTokenConsumer
    {
        event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

        UntrustedClaimsToken UntrustedClaimsToken { get; }
    }
}
