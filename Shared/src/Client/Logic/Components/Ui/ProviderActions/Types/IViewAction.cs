/*
 * Views expose a single current error message through GetErrorMessage.
 */
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions.Types
{
    public interface IViewAction
    {
        ErrorMessage GetErrorMessage();
    }
}
