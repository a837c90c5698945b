using System;
using System.Collections.Generic;
using System.IO;
using Shared.Client;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Client.Url;
using Windows.Shared.Resources;

namespace Stratus.WindowsClient.SettingsManagement
{
    /// <summary>
    /// The settings of the headless and SSO services, which the configurator sets: kept in the
    /// service's keychain, and the secrets through the storage given (so SSO's read-once
    /// credentials apply).
    /// </summary>
    public class ServiceSettingsManager : ISettingsManager, IConfiguratorManager
    {
        private const string SettingPrefix = "setting:";
        private readonly SecureStorage _secureStorage;
        private readonly Keychain _keychain;

        public ServiceSettingsManager(SecureStorage secureStorage, Keychain keychain)
        {
            _secureStorage = secureStorage;
            _keychain = keychain;
        }

        public bool IsService { get; set; } = true;

        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();

        public Uri ControllerUrl
        {
            get => string.IsNullOrEmpty(Read(nameof(ControllerUrl))) ? null : new Uri(Read(nameof(ControllerUrl)));
            set => Write(nameof(ControllerUrl), value?.ToString());
        }

        /// <summary>
        /// A service keeps the credentials it is configured with.
        /// </summary>
        public bool DefaultRememberMe => true;

        public byte[] SelectedProvider
        {
            get => string.IsNullOrEmpty(Read(nameof(SelectedProvider))) ? null : Convert.FromBase64String(Read(nameof(SelectedProvider)));
            set => Write(nameof(SelectedProvider), value == null ? null : Convert.ToBase64String(value));
        }

        public string Profile
        {
            get => Read(nameof(Profile));
            set => Write(nameof(Profile), value);
        }

        public string PreferredAuthenticationCertificateName
        {
            get => Read(nameof(PreferredAuthenticationCertificateName));
            set => Write(nameof(PreferredAuthenticationCertificateName), value);
        }

        public bool UseLocalComputerCertificateStore
        {
            set => Write(nameof(UseLocalComputerCertificateStore), value.ToString());
        }

        private bool UsesLocalComputerCertificateStore => Read(nameof(UseLocalComputerCertificateStore)) == true.ToString();

        public string ScriptsPath => Path.Combine(ProgramPaths.GetProgramDataPath(ApplicationConstants.Id), "Scripts");

        public string InstallerDownloadTemporaryPath => ProgramPaths.TempEvsaTixPath;

        public string DisplayName
        {
            get => Read(nameof(DisplayName));
            set => Write(nameof(DisplayName), value);
        }

        /// <summary>
        /// A service is started by the service control manager, not with a user's session.
        /// </summary>
        public bool AutoStart
        {
            get => false;
            set { }
        }

        public bool AutoSaml
        {
            get => Read(nameof(AutoSaml)) == true.ToString();
            set => Write(nameof(AutoSaml), value.ToString());
        }

        public bool HasPendingVersionUpdate
        {
            get => Read(nameof(HasPendingVersionUpdate)) == true.ToString();
            set => Write(nameof(HasPendingVersionUpdate), value.ToString());
        }

        /// <summary>
        /// A service has no user to ask: configuring it is its administrator's approval.
        /// </summary>
        public bool HasUserApproval
        {
            get => IsService || Read(nameof(HasUserApproval)) == true.ToString();
            set => Write(nameof(HasUserApproval), value.ToString());
        }

        public string ManagedAppConfig
        {
            get => Read(nameof(ManagedAppConfig));
            set => Write(nameof(ManagedAppConfig), value);
        }

        /// <summary>
        /// The identity provider that the configured controller URL names.
        /// </summary>
        public string ProviderName
        {
            get
            {
                var url = ControllerUrl;
                return url == null ? null : UrlFormatter.ParseUrlConfig(UrlFormatter.GetUrlConfig(url)).IdentityProviderName;
            }
        }

        /// <summary>
        /// Nothing is cached: every setting is read from the keychain when asked for.
        /// </summary>
        public void ReloadConfiguration()
        {
        }

        public void RemoveProfiles()
        {
            _secureStorage.FetchProfileIds().ForEach(_secureStorage.RemoveProfile);
            Profile = null;
        }

        public void RemoveControllerUrl()
        {
            ControllerUrl = null;
        }

        public void RemoveProvider()
        {
            SelectedProvider = null;
        }

        public void RemoveCredentials()
        {
            _secureStorage.RemoveCredentials();
        }

        public void RemoveCaCert(string hostname)
        {
            _secureStorage.RemoveCaCertificate(hostname);
        }

        public void RemoveAuthenticationCertificateName()
        {
            PreferredAuthenticationCertificateName = null;
        }

        public void StoreCredentials(Credentials credentials)
        {
            _secureStorage.StoreCredentials(credentials);
        }

        public string StoreAuthenticationCert(string authenticationCertificatePath, string authenticationCertificatePassword)
        {
            return _secureStorage.StoreAuthenticationCertificate(File.ReadAllBytes(authenticationCertificatePath), authenticationCertificatePassword);
        }

        public Credentials GetCredentials()
        {
            return _secureStorage.FetchCredentials();
        }

        public SecureCertificate GetAuthenticationCert()
        {
            var name = PreferredAuthenticationCertificateName;
            return string.IsNullOrEmpty(name)
                ? null
                : _secureStorage.FetchAuthenticationCertificates(UsesLocalComputerCertificateStore).Find(certificate => certificate.Name == name);
        }

        public List<SecureCertificate> GetLocalComputerCertificates()
        {
            return _secureStorage.FetchAuthenticationCertificates(true);
        }

        public void Wipe()
        {
            _keychain.Names(SettingPrefix).ForEach(_keychain.Remove);
        }

        private string Read(string name)
        {
            return _keychain.Fetch(SettingPrefix + name);
        }

        private void Write(string name, string value)
        {
            if (value == null)
            {
                _keychain.Remove(SettingPrefix + name);
            }
            else
            {
                _keychain.Store(SettingPrefix + name, name, value);
            }
        }
    }
}
