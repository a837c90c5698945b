/*
 * Logic driven by Process with the current time, exposing OnTrigger through a parameterless
 * delegate.
 */
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.ClientIdle
{
    public delegate void TriggerDelegate();

    public interface IClientIdleLogic
    {
        event TriggerDelegate OnTrigger;
        void Process(Time currentTime);
    }
}
