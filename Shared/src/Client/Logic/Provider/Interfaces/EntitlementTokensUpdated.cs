/*
 * Callback signature receiving authorization data on entitlement token updates.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void EntitlementTokensUpdated(AuthorizationData authorizationData);
}
