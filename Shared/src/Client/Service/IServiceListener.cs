/*
 * A disposable listener that is started explicitly and can be disposed either with or without
 * ending its open connections.
 */
using System;
using System.Net.Sockets;

namespace Shared.Client.Service
{
	public interface IServiceListener : IDisposable
	{
		void Start();
		void Dispose(bool killConnections);
	}
}
