/*
 * Holds a global and a local error plus extra text, and picks which of the two errors to show.
 */
namespace Shared.Client.Logic.Components.Ui.Types
{
    public class UiError
    {
        public ErrorMessage GlobalError { get; set; }
        public ErrorMessage LocalError { get; set; }
        public string ExtraMessage { get; set; }

        public ErrorMessage IfLocalOtherwiseGlobalError()
        {
            // Local wins only when it has text. For example, a local error with an empty message
            // falls back to the global error, even if that is null.
            return ErrorMessage.HasError(LocalError) ? LocalError : GlobalError;
        }

        public ErrorMessage IfGlobalOtherwiseLocalError()
        {
            // Mirror of the above, with the global error taking precedence.
            return ErrorMessage.HasError(GlobalError) ? GlobalError : LocalError;
        }
    }
}
