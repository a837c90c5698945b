namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Lets a provider learn that its current user action has ended.
    /// </summary>
    public interface IUserActionEndListener
    {
        /// <summary>
        /// Is triggered by whom called it. This lets the provider know it is finished and a new action can be created.
        /// </summary>
        void UserActionFinished();
    }
}
