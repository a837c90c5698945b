/*
 * Callback signature receiving the new claims token when it updates.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void ClaimsTokenUpdated(ClaimsToken claimsToken);
}
