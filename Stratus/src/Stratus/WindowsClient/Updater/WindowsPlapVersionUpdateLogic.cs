/*
 * Update logic for the installer run with the /L switch. After one successful install, it refuses
 * all further updates for the lifetime of this instance.
 */
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Windows.Shared.Updater;


namespace Stratus.WindowsClient.Updater
{
    public class WindowsPlapVersionUpdateLogic : WindowsServiceVersionUpdateLogic
    {
        private const string InstallerArgs = "/S /L /X";
        /// <summary>
        /// Set after a successful install and never reset, so every later trigger returns false
        /// until a new instance exists.
        /// </summary>
        private bool _waitingForReboot;

        public WindowsPlapVersionUpdateLogic() : base(InstallerArgs)
        {

        }

        protected override bool CanTriggerUpdate()
        {
            return !_waitingForReboot;
        }

        /// <summary>
        /// Failures leave the flag untouched, so another trigger may retry.
        /// </summary>
        protected override void OnUpdateError()
        {
            
        }

        protected override void OnUpdateSuccessfullyFinished()
        {
            _waitingForReboot = true;
        }
    }
}
