/*
 * Login UI action with an Authenticating flag, navigation flags for setup and login, handlers for
 * Plap and service responses, and a submit variant carrying those navigation choices.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public interface ILoginAction : IViewAction, IAction
    {
        bool Authenticating { get; set; }
        bool GoToSetup { get; }
        bool GoToLogin { get; }

        void PlapResponse(IConfiguratorManager configurationManager);
        void ServiceResponse(IConfiguratorManager configurationManager);
        void SubmitWithLinks(bool goToSetup, bool goToLogin = false);
    }
}
