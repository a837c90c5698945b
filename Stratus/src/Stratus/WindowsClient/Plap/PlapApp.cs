/*
 * Starts the headless client application and, alongside it, applies an update staged for install
 * on reboot. Run starts the install check on its own long-lived thread, then starts the business
 * logic. It waits for the business logic thread only when blocking is true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Win32;
using Shared.Client.App;
using Shared.Client.Logic;
using Shared.Debug;
using Shared.Utility.Thread;
using Stratus.WindowsClient.Updater;
using UpdateRegistries = Windows.Shared.Resources.RegistryQueries;
using UpdateRegistryManager = Windows.Shared.SettingsManagement.RegistryManager;

namespace Stratus.WindowsClient.Plap
{
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    public class PlapApp : ApplicationContext
    {
        public PlapApp(LogicFactory logicFactory) : base(logicFactory, false, true)
        {
        }

        public void Run(bool blocking = false)
        {
            // The install check runs off the calling thread, so business logic starts without
            // waiting for it and both proceed concurrently.
            LongThread.Run(InstallClientAsync, "headless app async install");
            StartBusinessLogic();
            if (blocking)
            {
                WaitForBusinessLogicThread();
            }
        }

        private void InstallClientAsync()
        {
            // The registry value names a reboot file; an empty value, or a path with no file
            // behind it, means nothing is pending.
            var rebootFile = UpdateRegistryManager.ReadRegValue(UpdateRegistries.RegistryAutoUpdateRebootFileLocationQuery, RegistryView.Default);
            if (string.IsNullOrEmpty(rebootFile))
            {
                return;
            }

            if (!File.Exists(rebootFile))
            {
                return;
            }

            InstallOnReboot.Install();

            try
            {
                // The delete comes only after Install returns; a failed delete is just logged and
                // leaves the file in place.
                File.Delete(rebootFile);
            }
            catch (Exception e)
            {
                Log.Warn("could not remove reboot file with reason " + e.Message);
            }
        }
    }
}
