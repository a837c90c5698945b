using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A remedy a gateway asks for over the control channel; the user answers it.
    /// </summary>
    public interface IRemedyControlChannelAction : IControlChannelAction, IConsumable
    {
        string Message { get; }
        string ActionIdentifier { get; }
    }
}
