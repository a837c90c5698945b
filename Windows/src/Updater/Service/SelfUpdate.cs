/*
 * Replaces the installed update service with the files of the running program and restarts
 * everything. Update stops the EvsatixUpdateService service and waits, copies this program's
 * folder to the updater install location from the registry, and sets the upgraded registry flag
 * only if the copy succeeded. It then retries InstallAndStartService, which uninstalls the old
 * service, registers the new one with the service verb and recovery options, and confirms it is
 * installed. Finally it starts the client UI as the logged-on user; each failure along the way is
 * logged and the next step still runs.
 */
using System;
using System.Threading;
using Windows.Shared.Service;
using Windows.Shared.Utils;
using Microsoft.Win32;
using Shared.Debug;
using Shared.Utility;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;

namespace Windows.Updater.Service
{
    public static class SelfUpdate
    {
        const int MaxTriesGetStatus = 5;
        const int StatusRetrySleepTime = 1000;
        const int MaxTriesService = 5;
        const int InstallRetrySleepTime = 1500;

        public static void Update()
        {
            var updaterInstallPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryUpdaterInstallLocationQuery, RegistryView.Default);
            // The source is the folder this program runs from, so the files copied are those of
            // the running program.
            var currentPath = AppDomain.CurrentDomain.BaseDirectory;

            // After the installation finished, we restart the bootloader
            // But the bootloader should wait for the updater service to be ended.
            // otherwise will fail during copying new File
            try
            {
                Log.Info("Stopping and waiting for service to end");
                // A failure to stop is only logged and the copy is still attempted.
                ServiceStatus.StopServiceAndWaitForExit("EvsatixUpdateService");
            }
            catch(Exception ex)
            {
                Log.Info(ex.Message + " and " + ex.StackTrace);
            }
            
            var count = 0;
            // Up to 5 attempts with no delay between them. The upgraded flag below is written only
            // when a copy attempt succeeds.
            while (count < MaxTriesService)
            {
                try
                {
                    Log.Info("Copy dir " + currentPath + " to " + updaterInstallPath);
                    Filesystem.CopyFiles(currentPath, updaterInstallPath);
                }
                catch (Exception e)
                {
                    Log.Info($"Failed to copy upgrade files - reason '{e.Message}'");
                    count++;
                    continue;
                }

                break;
            }

            // Count rises only on a failed copy: two failures then a success leave it at 2, below
            // 5, so the flag is written; five failures leave it at 5.
            if (count < MaxTriesService)
            {
                Log.Info("Upgrade complete, write to register");
                RegistryManager.WriteRegValue(RegistryQueries.RegistryUpdaterUpgradedQuery, 1, RegistryView.Default);
            }
            else
            {
                Log.Error("Could not copy upgrade files, upgrade not registered");
            }

            count = 0;
            while (count < MaxTriesService)
            {
                if (InstallAndStartService("EvsatixUpdateService", "EvsaTix SDP Update Service"))
                {
                    break;
                }

                // Waits 1500 ms after each failed attempt, including the fifth; a success breaks
                // with count below 5, which the check below reports as installed.
                Thread.Sleep(InstallRetrySleepTime);
                count++;
            }

            if (count == MaxTriesService)
            {
                Log.Error("Could not install and start service!");
            }
            else
            {
                Log.Info("Service successfully installed!");
            }

            try
            {
                Log.Info("Starting client");

                var updaterPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationUiExecutable, RegistryView.Default);
                var workingDirectory = System.IO.Path.GetDirectoryName(updaterPath);
                // Started with no arguments, unlike the --updater start in InstallationUi, and in
                // the folder of the UI executable.
                updaterPath.StartProcessAsCurrentUser(null, workingDirectory);
            }
            catch (Exception e)
            {
                // If we can't start the client, there's nothing we can do, since we can't do normal input/output now.
                Log.Error("Could not start normal client after upgrading - reason '" + e.Message + "'");
            }
        }

        private static bool InstallAndStartService(string serviceName, string serviceDisplayName)
        {
            var status = ServiceInstaller.GetServiceStatus(serviceName);

            var count = 0;
            // Each round tries to uninstall, waits 1000 ms and rereads the status; a service
            // already NotFound skips the loop with count 0.
            while (status != ServiceState.NotFound && count < MaxTriesService)
            {
                try
                {
                    Log.Info("Uninstalling current service '" + serviceName + "'");
                    ServiceInstaller.Uninstall(serviceName);
                }
                catch (Exception e)
                {
                    Log.Warn("Could not uninstall current service '" + e.Message + "'");
                }

                Thread.Sleep(StatusRetrySleepTime);

                status = ServiceInstaller.GetServiceStatus(serviceName);
                count++;
            }

            // Five rounds make count 5, and the method gives up without installing.
            if (count == MaxTriesService)
            {
                Log.Warn("Service was never fully removed");
                return false;
            }

            Log.Info("Service successfully removed");

            // The path is quoted so a folder with spaces stays one token; with the service
            // argument added, the installed service starts in Program's service mode.
            var serviceLocation = "\"" + RegistryManager.ReadRegValue(RegistryQueries.RegistryUpdaterServiceInstallLocationQuery, RegistryView.Default) + "\"";

            try
            {
                Log.Info("Installing and starting current service '" + serviceName + "'");
                ServiceInstaller.InstallAndStart(serviceName, serviceDisplayName, serviceLocation + " service");
                SetRecoveryOptions(serviceName);
            }
            catch (ApplicationException ex)
            {
                Log.Warn("Could not install current service '" + serviceName +
                         "' in path '" + serviceLocation + "' with reason '" + ex.Message + "'");
                return false;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                // Reached when SetRecoveryOptions finds sc exiting non-zero, or when sc cannot be
                // launched, which Process.Start reports as Win32Exception.
                Log.Warn("Could not set restart options for service '" + serviceName +
                         "' in path '" + serviceLocation + "' with reason '" + e.Message + "'");
                return false;
            }

            // A final query confirms the service exists; false here makes Update retry.
            return ServiceInstaller.ServiceIsInstalled(serviceName);
        }
        
        private static void SetRecoveryOptions(string serviceName)
        {
            const string recoveryOption = "restart/5000"; // Restart in 5 seconds
            const int resetPeriod = 30; // Reset fail acount after 30 seconds

            int exitCode;
            using (var process = new System.Diagnostics.Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // sc expects a space after reset= and actions=, which this string keeps.
                startInfo.Arguments = $"failure \"{serviceName}\" reset= {resetPeriod} actions= {recoveryOption}";

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
            }

            if (exitCode != 0)
            {
                // The exception carries no message; InstallAndStartService catches it and reports
                // that recovery options could not be set.
                throw new InvalidOperationException();
            }
        }
    }
}
