/*
 * Update logic for the always-on service installer. On top of the base download, verify and
 * install flow, it refuses to start while a previous update is in flight or while the desktop user
 * client process is running.
 */
using System.Diagnostics;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Windows.Shared.Updater;

namespace Stratus.WindowsClient.Updater
{
    public class WindowsAlwaysOnVersionUpdateLogic : WindowsServiceVersionUpdateLogic
    {
        private const string InstallerArgs = "/S /O /X";

        /// <summary>
        /// True while no update is in progress. It is set to false when an update is accepted and
        /// back to true by either completion callback.
        /// </summary>
        private bool _installReady = true;
        
        public WindowsAlwaysOnVersionUpdateLogic() : base(InstallerArgs)
        {

        }
        protected override bool CanTriggerUpdate()
        {
            if (!_installReady)
            {
                return false; 
            }

            // Processes are matched by name. Any running instance postpones the update, and the
            // flag stays true so a later trigger can try again.
            var desktopProcesses = Process.GetProcessesByName("EvsaTix SDP");

            if (desktopProcesses.Length != 0)
            {
                Log.Info("User Client is running. Skipping auto-update until the next token renewal.");
                return false;
            }
            _installReady = false;
            return true;
        }

        protected override void OnUpdateError()
        {
            _installReady = true;
        }

        protected override void OnUpdateSuccessfullyFinished()
        {
            _installReady = true;
        }
    }
}
