using System;
using System.IO;
using System.Reflection;
using Shared.Client;
using Shared.Client.App.Interfaces;
using Shared.Debug;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;
using Settings = Torlavio.Stratus.WindowsClient.Properties.Application;

namespace Stratus.WindowsClient.SettingsManagement
{
    /// <summary>
    /// The user's client settings, kept in the application settings (user.config). Every value is
    /// read from and written to the settings themselves, so what another path writes (for example
    /// the pending-update flag cleared after migration) is what this reads.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private static Settings Default => Settings.Default;

        public bool IsService { get; set; }

        public TimeoutSettings TimeoutSettings => new TimeoutSettings
        {
            RunScriptTimeout = Default.RunScriptTimeout,
            DeviceClaimsUpdateInterval = Default.DeviceClaimsUpdateInterval
        };

        /// <summary>
        /// An unknown level name gives Info.
        /// </summary>
        public LogLevel LogLevel => Enum.TryParse(Default.LogLevel, true, out LogLevel level) ? level : LogLevel.Info;

        public Uri ControllerUrl
        {
            get => string.IsNullOrEmpty(Default.ControllerUrl) ? null : new Uri(Default.ControllerUrl);
            set => Save(() => Default.ControllerUrl = value?.ToString() ?? "");
        }

        public bool DefaultRememberMe => Default.DefaultRememberMe;

        public byte[] SelectedProvider
        {
            get => string.IsNullOrEmpty(Default.SelectedProvider) ? null : Convert.FromBase64String(Default.SelectedProvider);
            set => Save(() => Default.SelectedProvider = value == null ? "" : Convert.ToBase64String(value));
        }

        public string Profile
        {
            get => Default.Profile;
            set => Save(() => Default.Profile = value ?? "");
        }

        /// <summary>
        /// The user's client has no configured authentication certificate.
        /// </summary>
        public string PreferredAuthenticationCertificateName => null;

        public string ScriptsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationConstants.Id, "Scripts");

        /// <summary>
        /// The folder the update is downloaded to and the updater takes it from.
        /// </summary>
        public string InstallerDownloadTemporaryPath => ProgramPaths.TempEvsaTixPath;

        public string DisplayName
        {
            get => Default.DisplayName;
            set => Save(() => Default.DisplayName = value ?? "");
        }

        /// <summary>
        /// Whether the client starts with the user's session (the Run key; empty when it does not).
        /// </summary>
        public bool AutoStart
        {
            get => !string.IsNullOrEmpty(RegistryManager.ReadRegValue(RunQuery));
            set => RegistryManager.WriteRegValue(RunQuery, value ? "\"" + Assembly.GetEntryAssembly()?.Location + "\"" : "");
        }

        public bool AutoSaml
        {
            get => Default.AutoSaml;
            set => Save(() => Default.AutoSaml = value);
        }

        public bool HasPendingVersionUpdate
        {
            get => Default.HasPendingVersionUpdate;
            set => Save(() => Default.HasPendingVersionUpdate = value);
        }

        public bool HasUserApproval
        {
            get => Default.HasUserApproval;
            set => Save(() => Default.HasUserApproval = value);
        }

        /// <summary>
        /// Configuration handed over by device management; not kept between runs.
        /// </summary>
        public string ManagedAppConfig { get; set; }

        public string UpdateExecutableName
        {
            get => Default.UpdateExecutableName;
            set => Save(() => Default.UpdateExecutableName = value ?? "");
        }

        public void Wipe()
        {
            Default.Reset();
            Default.Save();
        }

        private static readonly RegistryQuery RunQuery = new RegistryQuery(RegistryConstants.RegistryRunPath);

        private static void Save(Action change)
        {
            change();
            Default.Save();
        }
    }
}
