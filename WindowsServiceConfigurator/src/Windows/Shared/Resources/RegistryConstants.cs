/*
 * Collects registry locations as hive-prefixed path strings.
 */
namespace Windows.Shared.Resources
{
    public static class RegistryConstants
    {
        public const string RegistryArp = @"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\EvsaTix\";
        public const string RegistryArpSoftware = @"HKLM\Software\\Eldemex\\EvsaTix\";
        public const string RegistryRunPath = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run\EvsaTix SDP";

        /// <summary>
        /// These three are built at compile time by appending a value name to RegistryArp, which
        /// already ends in a backslash, so RegistryInstallLocation becomes the uninstall key path
        /// followed directly by InstallLocation.
        /// </summary>
        public const string RegistryExecutablePath = RegistryArp + @"ExecutableLocation";
        public const string RegistryExecutableServicePath = RegistryArp + @"ExecutableServiceLocation";
        public const string RegistryInstallLocation = RegistryArp + @"InstallLocation";
    }
}
