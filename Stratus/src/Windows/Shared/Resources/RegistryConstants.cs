namespace Windows.Shared.Resources
{
    public static class RegistryConstants
    {
        /// <summary>
        /// Paths start with a hive prefix, HKLM or HKCU, that callers must split off before opening
        /// a key.
        /// </summary>
        public const string RegistryArp = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EvsaTix\\";
        /// <summary>
        /// Unlike the entries below, this one contains doubled backslashes.
        /// </summary>
        public const string RegistryArpSoftware = "HKLM\\Software\\\\Eldemex\\\\EvsaTix\\";
        /// <summary>
        /// The per-user Run entry, named after ApplicationConstants.Executable.
        /// </summary>
        public const string RegistryRunPath = "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Run\\EvsaTix SDP";
        public const string RegistryExecutablePath = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EvsaTix\\ExecutableLocation";
        public const string RegistryExecutableServicePath = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EvsaTix\\ExecutableServiceLocation";
        public const string RegistryInstallLocation = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EvsaTix\\InstallLocation";
    }
}
