/*
 * A parameterless notification that carries no data, so a handler has to read any certificate
 * details itself.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
	public delegate void VpnCertificateInfoUpdated();
}
