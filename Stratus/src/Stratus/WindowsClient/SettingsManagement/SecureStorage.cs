using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Optional.Unsafe;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Cryptography.Interface.Certificate;
using Stratus.WindowsClient.SettingsManagement.ProfileStorage;

namespace Stratus.WindowsClient.SettingsManagement
{
    /// <summary>
    /// The client's secrets: credentials, cookies, the client certificate and the SPA setting in
    /// the keychain; controller CA certificates in the certificate store; profiles in the user's
    /// encrypted profile file. It is also the platform that signs with the user's certificates.
    /// </summary>
    public class SecureStorage : ISecureStorage, ISignableSecureCertificate
    {
        private const string CredentialsName = "credentials";
        private const string CookiePrefix = "cookie:";
        private const string ClientCertificatePrefix = "client:";
        private const string SpaName = "spa";
        private const string CaPrefix = "ca:";
        private const string NextCaPrefix = "nextca:";

        private readonly ICertificateManager _certificateManager;
        private readonly Keychain _keychain;
        private readonly ProfileManager _profileManager;

        /// <summary>
        /// The profile file is read and written whole, by the logic and the service requests alike.
        /// </summary>
        private readonly object _profileLock = new object();

        public SecureStorage(ICertificateManager certificateManager, Keychain keychain)
        {
            _certificateManager = certificateManager;
            _keychain = keychain;
            _profileManager = new ProfileManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "EvsaTix", keychain.TargetPrefix.TrimEnd(':') + ".profiles"));
            SecureCertificate.Platform = this;
        }

        public bool Available()
        {
            return _profileManager.CanRead() && _profileManager.CanWrite();
        }

        public virtual void StoreCredentials(Credentials credentials)
        {
            _keychain.Store(CredentialsName, credentials.Username, credentials.Password);
        }

        public virtual Credentials FetchCredentials()
        {
            return _keychain.Fetch(CredentialsName, out var username, out var password) ? new Credentials(username, password) : null;
        }

        public virtual void RemoveCredentials()
        {
            _keychain.Remove(CredentialsName);
        }

        public List<SecureCertificate> FetchAuthenticationCertificates()
        {
            return FetchAuthenticationCertificates(false);
        }

        public List<SecureCertificate> FetchAuthenticationCertificates(bool useLocalComputer)
        {
            return _certificateManager.FindAuthenticationCertificates(useLocalComputer).Select(certificate => new SecureCertificate
            {
                Id = certificate.Thumbprint,
                Name = certificate.GetNameInfo(X509NameType.SimpleName, false),
                Issuer = certificate.GetNameInfo(X509NameType.SimpleName, true),
                SubjectAlternativeName = certificate.GetNameInfo(X509NameType.UpnName, false)
            }).ToList();
        }

        public string StoreAuthenticationCertificate(byte[] p12, string password)
        {
            return _certificateManager.StoreAuthenticationP12(p12, password);
        }

        public void StoreOnBoardingCookie(string key, string value)
        {
            _keychain.Store(CookiePrefix + key, key, value);
        }

        public string FetchOnBoardingCookie(string key)
        {
            return _keychain.Fetch(CookiePrefix + key);
        }

        public void StoreCaCertificate(string hostname, string base64EncodedCaCertificate)
        {
            _certificateManager.StoreCertificate(CaPrefix + hostname, PemToDer(base64EncodedCaCertificate));
        }

        public string FetchCaCertificate(string hostname)
        {
            return DerToPem(_certificateManager.GetCertificate(CaPrefix + hostname));
        }

        public void RemoveCaCertificate(string hostname)
        {
            _certificateManager.RemoveCertificate(CaPrefix + hostname);
        }

        /// <summary>
        /// The certificate reads and is within its validity.
        /// </summary>
        public bool VerifyCertificate(string base64EncodedCertificate)
        {
            try
            {
                var certificate = new X509Certificate2(PemToDer(base64EncodedCertificate));
                return certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public void StoreNextCaCertificate(string hostname, string base64EncodedCaCertificate)
        {
            _certificateManager.StoreCertificate(NextCaPrefix + hostname, PemToDer(base64EncodedCaCertificate));
        }

        public string FetchNextCaCertificate(string hostname)
        {
            return DerToPem(_certificateManager.GetCertificate(NextCaPrefix + hostname));
        }

        /// <summary>
        /// The next CA becomes the CA, and the on-boarding cookies kept for the old CA are kept
        /// for the new one.
        /// </summary>
        public void MigrateNextCaCertificate(string hostname, string previousOnBoardingPrefix, string nextOnBoardingPrefix)
        {
            var next = _certificateManager.GetCertificate(NextCaPrefix + hostname);
            if (next != null)
            {
                _certificateManager.StoreCertificate(CaPrefix + hostname, next);
                _certificateManager.RemoveCertificate(NextCaPrefix + hostname);
            }
            foreach (var name in _keychain.Names(CookiePrefix + previousOnBoardingPrefix))
            {
                var key = name.Substring(CookiePrefix.Length);
                StoreOnBoardingCookie(nextOnBoardingPrefix + key.Substring(previousOnBoardingPrefix.Length), FetchOnBoardingCookie(key));
                _keychain.Remove(name);
            }
        }

        public void StoreClientCertificate(string distinguishedName, string base64EncodedPkcs12)
        {
            _keychain.Store(ClientCertificatePrefix + distinguishedName, distinguishedName, base64EncodedPkcs12);
        }

        public string FetchClientCertificate(string distinguishedName)
        {
            return _keychain.Fetch(ClientCertificatePrefix + distinguishedName);
        }

        public void RemoveClientCertificate(string distinguishedName)
        {
            _keychain.Remove(ClientCertificatePrefix + distinguishedName);
        }

        /// <summary>
        /// The SPA setting an older version stored; profiles carry it now.
        /// </summary>
        public string GetSpaConfig()
        {
            return _keychain.Fetch(SpaName);
        }

        public void ClearSpaConfig()
        {
            _keychain.Remove(SpaName);
        }

        public List<string> FetchProfileIds()
        {
            return Profiles().Profiles.Keys.ToList();
        }

        public void StoreProfile(string id, string data)
        {
            lock (_profileLock)
            {
                var profiles = Profiles();
                profiles.Profiles[id] = data;
                _profileManager.StoreProtectedData(profiles);
            }
        }

        public string LoadProfile(string id)
        {
            return Profiles().Profiles.TryGetValue(id, out var data) ? data : null;
        }

        public void RemoveProfile(string id)
        {
            lock (_profileLock)
            {
                var profiles = Profiles();
                if (profiles.Profiles.Remove(id))
                {
                    _profileManager.StoreProtectedData(profiles);
                }
            }
        }

        public void Wipe()
        {
            _keychain.RemoveAll();
            _certificateManager.Wipe();
            lock (_profileLock)
            {
                _profileManager.StoreProtectedData(new ProfilesDataContract());
            }
        }

        public byte[] SignSecureCertificateData(SecureCertificate certificate, byte[] data, out bool requiresPin)
        {
            requiresPin = false;
            using (var rsa = FindCertificate(certificate).GetRSAPrivateKey())
            {
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        public byte[] FetchSecureCertificateDer(SecureCertificate certificate)
        {
            return FindCertificate(certificate).RawData;
        }

        private X509Certificate2 FindCertificate(SecureCertificate certificate)
        {
            // The user's store first; the computer's is opened only when the user's lacks it.
            return new[] { false, true }.SelectMany(useLocalComputer => _certificateManager.FindAuthenticationCertificates(useLocalComputer))
                                        .FirstOrDefault(candidate => candidate.Thumbprint == certificate.Id)
                   ?? throw new CryptographicException($"Certificate '{certificate.Name}' is not in the certificate store.");
        }

        private ProfilesDataContract Profiles()
        {
            lock (_profileLock)
            {
                _profileManager.CanRead();
                return _profileManager.ReadProtectedData().ValueOrDefault() ?? new ProfilesDataContract();
            }
        }

        private static byte[] PemToDer(string pem)
        {
            var body = string.Concat(pem.Split('\n').Select(line => line.Trim()).Where(line => !line.StartsWith("-----")));
            return Convert.FromBase64String(body);
        }

        private static string DerToPem(byte[] der)
        {
            if (der == null)
            {
                return null;
            }
            var text = new StringBuilder("-----BEGIN CERTIFICATE-----\n");
            var base64 = Convert.ToBase64String(der);
            for (var i = 0; i < base64.Length; i += 64)
            {
                text.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append('\n');
            }
            return text.Append("-----END CERTIFICATE-----\n").ToString();
        }
    }
}
