/*
 * Builds an ICommunicationServer. The start flag defaults to true.
 */
using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces
{
	public interface IServiceServerCommunicationFactory
	{
		ICommunicationServer Create(bool start = true);
	}
}
