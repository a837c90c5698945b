/*
 * Internal state that is processed with the current time, reports status and can transition.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    internal interface IInternalState
    {
        bool DoTransition(IInternalState newState);
        ConnectionStatus ConnectionStatus { get; }
        void Process(Time currentTime);
    }
}
