/*
 * Update logic for the headless installer that only guards against overlapping updates: a trigger
 * is accepted only when no earlier one is still running.
 */
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Windows.Shared.Updater;

namespace Stratus.WindowsClient.Updater
{
    public class WindowsHeadlessVersionUpdateLogic : WindowsServiceVersionUpdateLogic
    {
        private const string InstallerArgs = "/S /E /X";

        private bool _installReady = true;
        
        public WindowsHeadlessVersionUpdateLogic() : base(InstallerArgs)
        {

        }
        protected override bool CanTriggerUpdate()
        {
            if (!_installReady)
            {
                return false;
            }

            // Cleared here and restored by OnUpdateError or OnUpdateSuccessfullyFinished, so a
            // second trigger before either callback is refused.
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
