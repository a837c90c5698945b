/*
 * Exposes a Processing flag and a parameterless OnProcessingDone event.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public delegate void ProcessingDoneDelegate();
    
    public interface IProcessingAction
    {
        bool Processing { get; }
        event ProcessingDoneDelegate OnProcessingDone;
    }
}
