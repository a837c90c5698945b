/*
 * VPN device contract covering raw packet writes, per-site status with an SslErrorCode and
 * protocol version, restart, and string messages to a site. Down is zero and so is the default
 * VpnSiteStatus.
 */
using Shared.Openssl;

namespace Shared.Vpn
{
	public enum VpnSiteStatus
	{
		Down,
		Connected,
		Up
	}

	public interface IVpnDevice 
	{
		bool WritePacket(byte[] pkt, int len);

		void SetSiteStatus(string site, string gwid, string gwhost, string gwip, VpnSiteStatus status, SslErrorCode error, int protocolVersion);
		void Restart();
		void SendTo(string site, string msg);
	}
}
