/*
 * Runs after a reboot. When the registry flag for a pending reboot install equals 1 and an install
 * directory is recorded, it deletes the .cleanup folder inside that directory and then resets the
 * flag to 0.
 */
using System.IO;
using Microsoft.Win32;
using Shared.Debug;
using Shared.Utility;
using Windows.Shared.SettingsManagement;
using Windows.Shared.Resources;

namespace Stratus.WindowsClient.Updater
{
    public static class InstallOnReboot
    {
        public static void Install()
        {
            // Any flag value other than exactly 1 skips the whole routine.
            var isInstallRequired = RegistryManager.ReadRegValueInt(
                RegistryQueries.RegistryAutoUpdateRebootRequiredQuery) == 1;

            if (!isInstallRequired)
            {
                Log.Info("Installation is not required");
                return;
            }

            var installDir = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationInstallationDirectory);

            if (string.IsNullOrEmpty(installDir))
            {
                Log.Info($"Installdir '{installDir}' empty");
                return;
            }

            Log.Info("Running installation after reboot");
            CleanUpTempInstallationDirs(installDir);

            Log.Info("Installation finished");

            // The flag is cleared only on this path. The early return for an empty install
            // directory leaves it at 1, so the check repeats on the next run.
            RegistryManager.WriteRegValue(RegistryQueries.RegistryAutoUpdateRebootRequiredQuery, 0);
        }

        private static void CleanUpTempInstallationDirs(string installDir)
        {
            var cleanupDir = Path.Combine(installDir, ".cleanup");

            // A missing .cleanup folder is not an error, and the flag is still cleared afterwards.
            if (!Directory.Exists(cleanupDir))
            {
                Log.Info("No cleanup dir");
                return;
            }

            Log.Info("Removing .cleanup folder");
            Filesystem.RemoveFolder(cleanupDir, true);
        }
    }
}
