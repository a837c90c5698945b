/*
 * Holds CA and VPN certificates as strings and fetches new ones: the CA certificate for a
 * controller URL, the next CA certificate with a claims token, and the VPN certificate through a
 * fetcher, with events announcing updates. CertificationForceUpdate records which certificate to
 * force-update. It also builds the SPA config from an entitlement token, cleans login tokens, and
 * stores or removes the client certificate per controller URL.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Spa;
using Shared.Client.Types.RsaKey;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// Provider that provides certificates.
    /// </summary>
    public interface ICertificateProvider
    {
        event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        event CaCertificateInfoUpdated OnCaCertificateUpdated;
        string CaCertificate { get; set; }
        string VpnCertificate { get; }

        CertificationForceUpdate CertificationForceUpdate { get; set; }

        SpaConfig GetSpa(EntitlementToken entitlementToken);
        void CleanLoginTokens();
        string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage);
        void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token);
        bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ClaimsToken token, ISecureStorage storage, string storageName);
        void StoreClientCertificate(ControllerUrl controllerUrl);
        void RemoveClientCertificate(ControllerUrl controllerUrl);
    }
}
