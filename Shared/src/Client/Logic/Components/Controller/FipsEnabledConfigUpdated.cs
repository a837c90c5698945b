/*
 * Callback signature carrying the new FIPS enabled flag when the config updates.
 */
namespace Shared.Client.Logic.Components.Controller
{
    public delegate void FipsEnabledConfigUpdated(bool fipsEnabled);
}
