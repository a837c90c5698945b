/*
 * An IVersionUpdateLogic that does nothing: no update is ever triggered or pending, confirming
 * does nothing, and updating never starts, so every query returns false.
 */
namespace Shared.Client.Logic.Components.AutoUpdate
{
    public class NullVersionUpdateLogic : IVersionUpdateLogic
    {
        public bool TriggerVersionUpdate(string url)
        {
            return false;
        }

        public bool HasPendingVersionUpdate()
        {
            return false;
        }

        public void ConfirmVersionUpdate()
        {
        }

        public bool StartUpdating()
        {
            return false;
        }
    }
}
