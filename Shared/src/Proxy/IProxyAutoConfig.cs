/*
 * Reads and applies the operating system's proxy settings as an OsProxyConfig value.
 */
namespace Shared.Proxy
{
	public interface IProxyAutoConfig
	{
		void SetOsProxyConfig(OsProxyConfig config);

		OsProxyConfig GetOsProxyConfig();
	}
}
