/*
 * Lifecycle of a UI action, from waiting for input to cancelled or done.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ActionState
    {
        WaitingForUserInput,
        UserInputReceived,
        Cancelled,
        Done
    }
}
