/*
 * Keeps the CA certificate and the client VPN certificate for a controller connection, and raises
 * an event each time either one is assigned. Both are read from secure storage first and obtained
 * from the controller only when missing. A new VPN certificate is made by generating a key pair
 * through the SSL provider, having the fetcher sign the public key, and combining the signed
 * result with the key pair. CertificationForceUpdate is shared with SiteStatusProvider: fetching a
 * fresh CA certificate sets it to VpnCert, which makes the next RetrieveVpnCertificate ignore a
 * stored certificate, and a successful retrieval sets it back to NoUpdate.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Client.Types.RsaKey;
using Shared.Debug;
using Shared.Http.Exceptions;

// ReSharper disable AccessToModifiedClosure

namespace Shared.Client.Logic.Provider
{
    public class CertificateProvider : ICertificateProvider

    {
        public event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        public event CaCertificateInfoUpdated OnCaCertificateUpdated;

        private string _caCertificate;

        /// <summary>
        /// Every assignment raises OnCaCertificateUpdated, even when the value is null or
        /// unchanged; SiteStatusProvider then holds back sites until the VPN certificate is
        /// assigned again.
        /// </summary>
        public string CaCertificate
        {
            get => _caCertificate;
            set
            {
                _caCertificate = value;
                OnCaCertificateUpdated?.Invoke();
            }
        }
        /// <summary>
        /// Written by this class and by SiteStatusProvider, which sets VpnCert or NextCaCert from
        /// site errors; RetrieveVpnCertificate only acts on VpnCert.
        /// </summary>
        public CertificationForceUpdate CertificationForceUpdate { get; set; }

        private string _vpnCertificate;
        /// <summary>
        /// Every assignment raises OnVpnCertificateUpdated, including the null from
        /// CleanLoginTokens and the storage lookup at the start of RetrieveVpnCertificate.
        /// </summary>
        public string VpnCertificate
        {
            get => _vpnCertificate;
            private set
            {
                _vpnCertificate = value;
                OnVpnCertificateUpdated?.Invoke();
            }
        }

        private readonly ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;
        private readonly ISslProvider _sslProvider;

        public CertificateProvider(ISecureStorage secureStorage, ITokenProvider tokenProvider) :
                this(secureStorage, tokenProvider, new OpenSslProvider())
        {
        }

        public CertificateProvider(ISecureStorage secureStorage, ITokenProvider tokenProvider, ISslProvider sslProvider)
        {
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
            _sslProvider = sslProvider;
        }

        /// <summary>
        /// Returns null when the certificate came from storage and the fetched certificate
        /// otherwise, so a non-null result tells the caller the certificate is new. The lookup key
        /// is the controller host alone, and it reads the storage argument rather than
        /// _secureStorage.
        /// </summary>
        public string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage)
        {
            var cert = storage.FetchCaCertificate(controllerUrl.Url.Host);
            if (!string.IsNullOrEmpty(cert))
            {
                Log.Info($"CA certificate found in the storage for '{controllerUrl.Url.Host}'.");
                CaCertificate = cert;
                return null;
            }

            Log.Info("No CA certificate found in storage. Retrieving from controller.");
            // The fetched certificate is not stored here, and the force flag makes the next VPN
            // retrieval request a new certificate instead of reusing the stored one.
            CaCertificate = fetcher.GetCaCertificate(controllerUrl);
            CertificationForceUpdate = CertificationForceUpdate.VpnCert;
            return CaCertificate;
        }

        /// <summary>
        /// Only HttpNotFoundException is treated as "no next certificate"; any other failure from
        /// the fetcher or the store propagates. The result is stored through _secureStorage, not
        /// through a storage argument.
        /// </summary>
        public void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token)
        {
            try
            {
                Log.Info("Checking next CA certificate.");
                var nextCert = fetcher.GetNextCaCertificate(token);
                Log.Info("Received a next CA certificate. Storing it.");
                _secureStorage.StoreNextCaCertificate(controllerUrl.Url.Host, nextCert);
            }
            catch (HttpNotFoundException)
            {
                Log.Info("No next CA certificate in the system.");
            }
        }

        /// <summary>
        /// Only the VPN certificate is cleared; the CA certificate and the force flag keep their
        /// values.
        /// </summary>
        public void CleanLoginTokens()
        {
            VpnCertificate = null;
        }
        /// <summary>
        /// With no SPA key the returned config is left empty; when there is one, the site Id, not
        /// its display name, is used as the SPA name.
        /// </summary>
        public SpaConfig GetSpa(EntitlementToken entitlementToken)
        {
            var spaConfig = new SpaConfig();

            if (entitlementToken.SiteInfo.SpaKey != null)
            {
                spaConfig.Name = entitlementToken.SiteInfo.Id;
                spaConfig.Key = entitlementToken.SiteInfo.SpaKey;
            }

            return spaConfig;
        }

        /// <summary>
        /// Returns true when a usable certificate was found or created, and false only when signing
        /// yields null.
        /// </summary>
        public bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ClaimsToken token, ISecureStorage storage, string storageName)
        {
            var distinguishedName = token.Info.DistinguishedName;
            VpnCertificate = storage.FetchClientCertificate(storageName);
            // A stored certificate is reused only while no VPN update is forced; otherwise it is
            // replaced even though it exists.
            if (VpnCertificate != null && CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                Log.Info($"VPN certificate found in secure storage for '{distinguishedName}'.");
                return true;
            }

            Log.Info($"No VPN certificate found in secure storage for '{distinguishedName}'. Generating a key-pair for a new one.");
            var rsaKeyPair = _sslProvider.GenerateKeyPair();
            Log.Info(
                    "A new key-pair for VPN certificate is generated. Requesting for controller to create a certificate out of it.");

            if (!SignVpnCertificate(rsaKeyPair.PublicKey, out var clientCertificate, fetcher, token))
            {
                Log.Error($"VPN certificate signing for '{distinguishedName}' has failed.");
                return false;
            }

            Log.Info($"New VPN certificate for '{distinguishedName}' is retrieved from controller.");
            Log.Debug(clientCertificate);

            // The flag is reset only on success, so a failed signing leaves the forced update in
            // place for the next call.
            CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
            Log.Info($"VPN certificate retrieved for {distinguishedName}.");
            VpnCertificate = _sslProvider.CreateCertificate(rsaKeyPair, clientCertificate);
            return true;
        }

        /// <summary>
        /// The fetcher returning null is the only failure signal; the out value is then null.
        /// </summary>
        private static bool SignVpnCertificate(string rsaPublicKey, out string vpnCertificate, IVpnCertificateFetcher fetcher, ClaimsToken token)
        {
            vpnCertificate = fetcher.SignVpnCertificate(token, rsaPublicKey);
            return vpnCertificate != null;
        }

        /// <summary>
        /// Does nothing when there is no claims token, its distinguished name is empty, or a
        /// certificate is already stored under that name, so an existing entry is never
        /// overwritten.
        /// </summary>
        public void StoreClientCertificate(ControllerUrl controllerUrl)
        {
            var distinguishedName = _tokenProvider.ClaimsToken?.Info.DistinguishedName;

            if (string.IsNullOrEmpty(distinguishedName) ||
                ControllerCertificate.ClientCertificateExists(controllerUrl, _secureStorage, distinguishedName))
            {
                return;
            }

            var storageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, distinguishedName);
            _secureStorage.StoreClientCertificate(storageName, VpnCertificate);
        }

        /// <summary>
        /// Without a claims token the storage name cannot be built, so nothing is removed.
        /// </summary>
        public void RemoveClientCertificate(ControllerUrl controllerUrl)
        {
            if (_tokenProvider.ClaimsToken == null)
            {
                return;
            }
            var storageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, _tokenProvider.ClaimsToken.Info.DistinguishedName);
            _secureStorage.RemoveClientCertificate(storageName);
        }
    }
}
