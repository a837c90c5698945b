/*
 * Receives a consumable remedy through a single Consume call.
 */
namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    public interface IRemedyConsumer
    {
        void Consume(IConsumable consumable);
    }
}
