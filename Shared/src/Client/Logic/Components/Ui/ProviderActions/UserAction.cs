/*
 * Base for processing actions shown to the user: subclasses supply Type, the constructor sets Id,
 * Message and Source, and the display flags start false until a subclass or caller sets them.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public abstract class UserAction : ProcessingAction, IUserAction {
        public abstract string Type { get; }
        public string Id { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public bool ShowSuccessfulCheck { get; set; }
        public bool ShowFullscreen { get; set; }

        protected UserAction(string id, string message, string source) {
            Id = id;
            Message = message;
            Source = source;
        }
    }
}
