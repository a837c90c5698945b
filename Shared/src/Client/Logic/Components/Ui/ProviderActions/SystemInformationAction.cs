/*
 * An action carrying only a read-only message, fixed at construction and shown by ToString.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public class SystemInformationAction : Action {
        public string Message { get; }

        public SystemInformationAction(string message) {
            Message = message;
        }

        public override string ToString() {
            return $"Message: {Message}";
        }
    }
}
