/*
 * A login action that adds a settable in-progress flag.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public class SamlLoginAction : AuthenticationLoginAction {
        public bool LoginInProgress { get; set; }
    }
}
