/*
 * Which certificate, if any, should be force-updated: none, next CA, or VPN.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public enum CertificationForceUpdate
    {
        NoUpdate,
        NextCaCert,
        VpnCert,
    }
}
