/*
 * Declares a callback that delivers a SamlTokenContract from the Tokens namespace.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Service
{
	public delegate void SamlTokenReceived(SamlTokenContract token);
}
