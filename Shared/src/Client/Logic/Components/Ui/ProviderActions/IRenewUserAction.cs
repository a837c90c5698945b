namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// A prompt to log in again before the current login runs out.
    /// </summary>
    public interface IRenewUserAction : IUserAction
    {
        string Name { get; }
    }
}
