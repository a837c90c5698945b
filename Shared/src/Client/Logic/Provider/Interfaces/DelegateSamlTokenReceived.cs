/*
 * Declares a callback that hands over an updated UntrustedClaimsToken.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
	public delegate void UntrustedClaimsTokenUpdated(Client.Tokens.UntrustedClaimsToken untrustedClaimsToken);
}
