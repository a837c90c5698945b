using Windows.Shared.SettingsManagement;

namespace Windows.Shared.Resources
{
    /// <summary>
    /// The registry values the installer writes and the programs read.
    /// </summary>
    public static class RegistryQueries
    {
        public static readonly RegistryQuery RegistryApplicationUiExecutable = new RegistryQuery(RegistryConstants.RegistryExecutablePath);
        public static readonly RegistryQuery RegistryApplicationServiceExecutable = new RegistryQuery(RegistryConstants.RegistryExecutableServicePath);
        public static readonly RegistryQuery RegistryApplicationInstallationDirectory = new RegistryQuery(RegistryConstants.RegistryInstallLocation);

        public static readonly RegistryQuery RegistryIsPlap = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "IsPlap");
        public static readonly RegistryQuery RegistryLogLevel = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "LogLevel");
        public static readonly RegistryQuery RegistryPlapLogLevel = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "PlapLogLevel");
        public static readonly RegistryQuery RegistryApplicationAlwaysOn = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "AlwaysOn");
        public static readonly RegistryQuery RegistryAutoUpdateRebootRequiredQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "AutoUpdateRebootRequired");
        public static readonly RegistryQuery RegistryAutoUpdateRebootFileLocationQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "AutoUpdateRebootFileLocation");
        public static readonly RegistryQuery RegistryUpdaterIsEnabled = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterIsEnabled");
        public static readonly RegistryQuery RegistryUpdaterInstallLocationQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterInstallLocation");
        public static readonly RegistryQuery RegistryUpdaterServiceInstallLocationQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterServiceLocation");
        public static readonly RegistryQuery RegistryUpdaterBootloaderInstallLocationQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterBootloaderLocation");
        public static readonly RegistryQuery RegistryUpdaterUpgradeLocationQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterUpgradeLocation");
        public static readonly RegistryQuery RegistryUpdaterUpgradedQuery = new RegistryQuery(RegistryConstants.RegistryArpSoftware + "UpdaterUpgraded");
    }
}
