/*
 * A UI action with type, ID, message, source and display flags; Id and Source are settable.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public interface IUserAction : IAction
    {
        string Type { get; }
        string Id { get; set; }
        bool Processing { get; set; }
        bool ShowSuccessfulCheck { get; set; }
        string Message { get; }
        
        string Source { get; set; }

        bool ShowFullscreen { get; set; }
    }

}
