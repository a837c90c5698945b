/*
 * Factory that yields IServiceListener instances, each of which the caller then starts and
 * disposes.
 */
namespace Shared.Client.Service
{
	public interface IServiceListenerFactory
	{
		IServiceListener CreateServiceListener();
	}
}
