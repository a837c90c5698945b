/*
 * A control channel action that also carries its token ID.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    public interface ITokenAction : IControlChannelAction
    {
        string TokenId { get; }
    }

}
