/*
 * A fullscreen user action with a fixed id and type and no message, recording the source it was
 * created with.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions {
    public class UnsupportedShortcutAction : UserAction {
        private const string FixedId = "unsupported-shortcut";

        public UnsupportedShortcutAction(string source) : base(FixedId, null, null) {
            ShowFullscreen = true;
            Source = source;
        }

        public override string Type => "unsupportedShortcut";
    }
}
