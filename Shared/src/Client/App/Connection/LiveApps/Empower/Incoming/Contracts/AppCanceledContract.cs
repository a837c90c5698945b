/*
 * Field-less payload for app-canceled requests. Its handler reads nothing from it.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class AppCanceledContract
    {
    }
}
