/*
 * Windows user-client update logic built on the shared VersionUpdateLogic. It makes sure the
 * download folder exists, records the downloaded installer path in settings and verifies the
 * installer's certificate. At StartUpdating it hands the path to the updater service over a pipe
 * instead of running the installer itself. Every failure there shows the user an error message and
 * returns false.
 */
using System;
using System.IO;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;
using Shared.Debug;
using Stratus.WindowsClient.SettingsManagement;
using Windows.Shared.Updater;

namespace Stratus.WindowsClient.Updater
{
    public class WindowsVersionUpdateLogic : VersionUpdateLogic
    {
        private readonly SettingsManager _settingsManager;

        public WindowsVersionUpdateLogic( SettingsManager settingsManager, IActionCenterProvider actionCenter, string installerDownloadTempPath) : base(settingsManager, actionCenter, installerDownloadTempPath)
        {
            _settingsManager = settingsManager;
        }

        protected override bool OnTriggerUpdate(string url)
        {
            // An existing folder is reused. Otherwise it is created, and failing to create it
            // cancels the trigger.
            if (Directory.Exists(InstallerDownloadTempPath))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(InstallerDownloadTempPath);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Could not find or create path {InstallerDownloadTempPath} with reason {e.Message}");
            }
            return false;
        }

        protected override void OnDownloadComplete(string filePath)
        {
            // Stored in settings rather than in a field, so StartUpdating reads it back from
            // there.
            _settingsManager.UpdateExecutableName = filePath;
        }

        protected override bool VerifyInstaller(string filePath)
        {
            return Verification.VerifyCert(filePath);
        }

        public override bool StartUpdating()
        {
            var path = _settingsManager.UpdateExecutableName;

            // File.Exists also returns false for a null or empty path, so an unset setting lands
            // here too.
            if (!File.Exists(path))
            {
                Log.Error($"Could not start update because installer executable could not be found in path {path}");
                ShowError(new ErrorMessage(DisplayMessages.ClientUpdateStartError));
                return false;
            }

            // The using declaration disposes the client, and its pipe worker with it, on every
            // return below.
            using var updaterClient = new UpdaterClient();

            try
            {
                updaterClient.Start();
            }
            catch (Exception e)
            {
                Log.Warn($"Could not start connection to update service with reason {e.Message}");
                ShowError(new ErrorMessage(DisplayMessages.ClientUpdateServiceError));
                return false;
            }

            try
            {
                // Cleared before the request is sent, so the pending flag is dropped even if the
                // service refuses or the call throws.
                SettingsManager.HasPendingVersionUpdate = false;

                // Blocks until the service answers; false means the service could not launch the
                // installer.
                if (updaterClient.TryUpdate(path))
                {
                    return true;
                }

                Log.Warn("Update service could not start the installer, check service logs");
            }
            catch (Exception e)
            {
                Log.Warn($"Could not send update message to service with reason {e.Message}");
            }

            ShowError(new ErrorMessage(DisplayMessages.ClientUpdateStartError));
            return false;
        }
    }
}
