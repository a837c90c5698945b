/*
 * Persistence contract for credentials, certificates, onboarding cookies and profiles. Each kind
 * has its own key: hostname for CA and next CA certificates, distinguished name for client
 * certificates, key for cookies and id for profiles. Certificates cross this interface as base64
 * strings, with client certificates as base64 PKCS#12. MigrateNextCaCertificate takes a hostname
 * and a previous and a next onboarding prefix, and Wipe takes no key at all.
 */
using System.Collections.Generic;
using Shared.Client.Tokens;
using Shared.Client.Url;

namespace Shared.Client.App.Interfaces
{
    public interface ISecureStorage
    {
        bool Available();

        void StoreCredentials(Credentials credentials);
        Credentials FetchCredentials();
        void RemoveCredentials();

        List<SecureCertificate> FetchAuthenticationCertificates();

        void StoreOnBoardingCookie(string key, string value);
        string FetchOnBoardingCookie(string key);

        // CA
        void StoreCaCertificate(string hostname, string base64EncodedCaCertificate);
        string FetchCaCertificate(string hostname);

        bool VerifyCertificate(string base64EncodedCertificate);

        // Next CA
        void StoreNextCaCertificate(string hostname, string base64EncodedCaCertificate);

        string FetchNextCaCertificate(string hostname);

        void MigrateNextCaCertificate(string hostname, string previousOnBoardingPrefix,
            string nextOnBoardingPrefix);

        // Certificates added via api
        void StoreClientCertificate(string distinguishedName, string base64EncodedPkcs12);
        string FetchClientCertificate(string distinguishedName);
        void RemoveClientCertificate(string distinguishedName);

        string GetSpaConfig();
        void ClearSpaConfig();

        List<string> FetchProfileIds();
        void StoreProfile(string id, string data);
        string LoadProfile(string id);
        void RemoveProfile(string id);
        void Wipe();
    }
}
