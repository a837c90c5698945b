namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Something the user-action logic turns into a prompt for the user: a remedy, a message of
    /// the day, a notice.
    /// </summary>
    public interface IConsumable
    {
    }
}
