/*
 * Base for renew actions: passes the name as the message, keeps it as Name, and shows fullscreen.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public abstract class RenewUserAction : UserAction, IRenewUserAction {
        public string Name { get; }

        protected RenewUserAction(string id, string name) : base(id, name, null) {
            Name = name;
            ShowFullscreen = true;
        }
    }
}
