/*
 * Contract for a component that can reload its service configuration on request.
 */
namespace Shared.Service.Interfaces
{
	public interface IServiceConfigHandler
	{
		void Reload();
	}
}
