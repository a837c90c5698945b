/*
 * A login and view action that adds a read-only RememberMe flag.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public interface IAuthenticationsAction : ILoginAction, IViewAction
    {
        bool RememberMe { get; }
    }
}
