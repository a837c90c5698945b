/*
 * A disposable system service. StartService defaults to non-blocking, and Stopping handles
 * shutdown.
 */
using System;

namespace Shared.Service.Interfaces
{
	public interface ISystemService : IDisposable
	{
		void StartService(bool blocking = false);

		void Stopping();
	}
}
