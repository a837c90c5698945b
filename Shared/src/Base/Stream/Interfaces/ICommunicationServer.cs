/*
 * Server contract: Start begins serving, and OnConnectionOpen reports opened connections as
 * ICommunication.
 */
using System;

namespace Shared.Base.Stream.Interfaces
{
    public interface ICommunicationServer : IDisposable
    {
        event ConnectionOpenDelegate OnConnectionOpen;
        void Start();
    }
}
