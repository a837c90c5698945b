/*
 * Runs the updater as a system service: on start it launches background cleanup tasks and then
 * opens the updater pipe, which serves requests through a shared Installer. The upgrade folder
 * path is read once from the registry at construction, and an upgraded flag in the registry
 * decides whether that folder is removed. One cancellation token is shared by all cleanup tasks,
 * and Dispose cancels it so pending retries stop waiting. StartService returns without waiting for
 * the cleanup tasks to finish.
 */
using Microsoft.Win32;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;
using Shared.Debug;
using Shared.Service.Interfaces;
using Shared.Utility;

namespace Windows.Updater.Service
{
    public class UpdateService : ISystemService
    {
        /// <summary>
        /// Four attempts in all, since the loop runs i = 0 to 3.
        /// </summary>
        private const int MaxTriesRemoveUpgradeFolder = 3;
        /// <summary>
        /// Milliseconds waited between removal attempts.
        /// </summary>
        private const int RemoveUpgradeFolderWaitTime = 1000;
        private readonly UpdaterPipeServer _updaterPipeServer;
        private readonly Installer _installer;
        private readonly string _upgradeDir;

        /// <summary>
        /// Cancelled in Dispose; shared by every cleanup task so they can stop early.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public UpdateService()
        {
            // The same Installer instance is given to the pipe server and disposed in Stopping.
            _installer = new Installer();
            _updaterPipeServer = new UpdaterPipeServer(_installer, "evsatix.updater.service", "evsatix.updater.service");
            _upgradeDir = RegistryManager.ReadRegValue(RegistryQueries.RegistryUpdaterUpgradeLocationQuery);
        }

        public void Dispose()
        {
            _updaterPipeServer.Dispose();
            // Cancelling here wakes any removal retry blocked in WaitOne so its loop ends.
            _cancellationTokenSource.Cancel();
        }

        public void StartService(bool blocking = false)
        {
            // The cleanup tasks are only started here, so the pipe server begins listening while
            // they may still be running.
            RemoveTasks(_cancellationTokenSource.Token);
            _updaterPipeServer.Start();
        }

        public void Stopping()
        {
            _updaterPipeServer.Dispose();
            _installer.Dispose();
        }

        /// <summary>
        /// Starts three independent tasks with no ordering among them; each logs its own outcome
        /// and none is awaited.
        /// </summary>
        private void RemoveTasks(CancellationToken cancellationToken)
        {
            var taskFactory = new TaskFactory();

            // Remove installer temp folder
            taskFactory.StartNew(() =>
            {
                try
                {
                    Filesystem.RemoveFilesInFolder(ProgramPaths.TempEvsaTixPath, true);
                }
                catch (Exception)
                {
                    Log.Warn("Failed to clean installer temp folder.");
                }
            }, cancellationToken);

            Log.Debug("Check for upgrade leftovers to remove");
            // Remove leftover folders
            taskFactory.StartNew(() =>
            {
                var isUpgraded = RegistryManager.ReadRegValueInt(RegistryQueries.RegistryUpdaterUpgradedQuery);
                // Only the value 1 triggers cleanup; any other value skips it.
                if (isUpgraded != 1)
                {
                    return;
                }

                Log.Debug("Service has been upgraded, remove leftover files");
                // Uses <= so the count reaches MaxTriesRemoveUpgradeFolder, and only that last
                // pass logs the files that could not be removed. A folder already gone counts as
                // removed.
                for (var i = 0; i <= MaxTriesRemoveUpgradeFolder && !cancellationToken.IsCancellationRequested; i++)
                {
                    var lastTry = i == MaxTriesRemoveUpgradeFolder;
                    // On success the flag is reset to 0 so later starts skip this cleanup.
                    if (!System.IO.Directory.Exists(_upgradeDir) || Filesystem.RemoveFolder(_upgradeDir, lastTry))
                    {
                        Log.Info("Upgrade files successfully removed");
                        RegistryManager.WriteRegValue(RegistryQueries.RegistryUpdaterUpgradedQuery, 0);
                        return;
                    }

                    // Returns early if the token is cancelled, and the loop condition then stops
                    // further attempts.
                    cancellationToken.WaitHandle.WaitOne(RemoveUpgradeFolderWaitTime);
                }
                // Reached after all four attempts fail or after cancellation; the flag stays 1, so
                // the next start tries again.
                Log.Warn("Upgrade folder could not be fully removed");
            }, cancellationToken);

            // Remove old installer folder
            taskFactory.StartNew(() =>
            {
                var installPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationInstallationDirectory);
                // For example an install path C:\App gives C:\App\Updater\Current.
                var path = System.IO.Path.Combine(installPath, "Updater", "Current");
                try
                {
                    Filesystem.RemoveFolder(path, true);
                }
                catch (Exception)
                {
                    Log.Warn("Failed to clean legacy current folder.");
                }
            }, cancellationToken);
        }
    }
}
