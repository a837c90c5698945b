/*
 * Parameterless; listeners read ISiteStatusProvider.FipsEnabled for the current value.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void FipsEnabledUpdated();
}
