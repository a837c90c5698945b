using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Shared.Cryptography.Interface.Certificate;

namespace Shared.Cryptography
{
    /// <summary>
    /// Certificates in the user's certificate store of the given name, each kept under an alias.
    /// Which certificate an alias names is kept beside the store, in the registry key
    /// HKCU\Software\Eldemex\{store}\Certificates (alias = thumbprint). Authentication
    /// certificates are the user's (or the computer's) personal certificates with a private key.
    /// </summary>
    public class CertificateManager : ICertificateManager
    {
        private const X509KeyStorageFlags KeyStorage = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;
        private readonly string _storeName;

        public CertificateManager(string storeName)
        {
            _storeName = storeName;
        }

        private string IndexKey => $@"Software\Eldemex\{_storeName}\Certificates";

        public byte[] GetCertificate(string alias)
        {
            return Find(alias)?.RawData;
        }

        public byte[] GetP12(string alias, string encryptPassword)
        {
            var certificate = Find(alias);
            return certificate != null && certificate.HasPrivateKey ? certificate.Export(X509ContentType.Pkcs12, encryptPassword) : null;
        }

        public List<X509Certificate2> FindAuthenticationCertificates(bool useLocalComputer = false)
        {
            using (var store = new X509Store(StoreName.My, useLocalComputer ? StoreLocation.LocalMachine : StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Cast<X509Certificate2>().Where(certificate => certificate.HasPrivateKey).ToList();
            }
        }

        public void StoreCertificate(string alias, byte[] certificate)
        {
            Add(alias, new X509Certificate2(certificate));
        }

        public void StoreP12(string alias, byte[] p12, string decryptPassword)
        {
            Add(alias, new X509Certificate2(p12, decryptPassword, KeyStorage));
        }

        /// <summary>
        /// Imports the certificate and its key into the user's personal store; the result is the
        /// certificate's name.
        /// </summary>
        public string StoreAuthenticationP12(byte[] p12, string decryptPassword)
        {
            var certificate = new X509Certificate2(p12, decryptPassword, KeyStorage);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            return certificate.GetNameInfo(X509NameType.SimpleName, false);
        }

        public void RemoveCertificate(string alias)
        {
            var certificate = Find(alias);
            if (certificate != null)
            {
                using (var store = OpenStore())
                {
                    store.Remove(certificate);
                }
            }
            using (var index = Registry.CurrentUser.CreateSubKey(IndexKey))
            {
                index.DeleteValue(alias, false);
            }
        }

        public void Wipe()
        {
            using (var index = Registry.CurrentUser.CreateSubKey(IndexKey))
            {
                index.GetValueNames().ToList().ForEach(RemoveCertificate);
            }
        }

        private void Add(string alias, X509Certificate2 certificate)
        {
            RemoveCertificate(alias);
            using (var store = OpenStore())
            {
                store.Add(certificate);
            }
            using (var index = Registry.CurrentUser.CreateSubKey(IndexKey))
            {
                index.SetValue(alias, certificate.Thumbprint);
            }
        }

        private X509Certificate2 Find(string alias)
        {
            string thumbprint;
            using (var index = Registry.CurrentUser.OpenSubKey(IndexKey))
            {
                thumbprint = index?.GetValue(alias) as string;
            }
            if (thumbprint == null)
            {
                return null;
            }
            using (var store = OpenStore())
            {
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault();
            }
        }

        private X509Store OpenStore()
        {
            var store = new X509Store(_storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            return store;
        }
    }
}
