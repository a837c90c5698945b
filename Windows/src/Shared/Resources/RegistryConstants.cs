/*
 * Builds full registry paths from the application constants, so the uninstall entry, the software
 * key and the per-user Run entry all follow the application id and executable name.
 */
namespace Windows.Shared.Resources
{
    /// <summary>
    /// Registry paths
    /// </summary>
    public static class RegistryConstants
    {
        /// <summary>
        /// The trailing backslash lets the value paths below be formed by appending a bare value
        /// name.
        /// </summary>
        public const string RegistryArp = @"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ApplicationConstants.Id + @"\";
        public const string RegistryArpSoftware = @"HKLM\" + ApplicationConstants.RegistryName + @"\";

        /// <summary>
        /// The Run entry's value name is the executable display name.
        /// </summary>
        public const string RegistryRunPath = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run\" +
                                              ApplicationConstants.Executable;
        public const string RegistryExecutablePath = RegistryArp + @"ExecutableLocation";
        public const string RegistryExecutableServicePath = RegistryArp + @"ExecutableServiceLocation";

        public const string RegistryInstallLocation = RegistryArp + @"InstallLocation";
    }
}
