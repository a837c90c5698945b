/*
 * Configuration contract covering the controller URL, provider and certificate preferences,
 * removal and storage of profile data, and fetching of credentials and certificates.
 * StoreAuthenticationCert takes a certificate path and its password and returns a string,
 * RemoveCaCert is keyed by hostname, and UseLocalComputerCertificateStore can only be set.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Tokens;

namespace Shared.Client.App.Interfaces
{
    public interface IConfiguratorManager
    {
        // Pre-configuration.
        void ReloadConfiguration();
        Uri ControllerUrl { get; set; }
        string ProviderName { get; }
        bool UseLocalComputerCertificateStore { set; }
        string PreferredAuthenticationCertificateName { get; set; }

        // Profiles.
        void RemoveProfiles();
        void RemoveControllerUrl();
        void RemoveProvider();
        void RemoveCredentials();
        void RemoveCaCert(string hostname);
        void RemoveAuthenticationCertificateName();
        void StoreCredentials(Credentials credentials);
        string StoreAuthenticationCert(string authenticationCertificatePath, string authenticationCertificatePassword);

        // Data fetching.
        Credentials GetCredentials();
        SecureCertificate GetAuthenticationCert();
        List<SecureCertificate> GetLocalComputerCertificates();
    }
}
