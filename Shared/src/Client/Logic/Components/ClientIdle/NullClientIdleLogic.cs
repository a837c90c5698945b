using Shared.Base.Types;


namespace Shared.Client.Logic.Components.ClientIdle
{
    /// <summary>
    /// Null object used when idle detection is off; Process does nothing and OnTrigger never fires.
    /// </summary>
    public class NullClientIdleLogic : IClientIdleLogic
    {
        public event TriggerDelegate OnTrigger;
        
        public void Process(Time currentTime)
        {
        }

        //make the compiler happy :)
        private void Dummy()
        {
            OnTrigger?.Invoke();
        }
    }
}
