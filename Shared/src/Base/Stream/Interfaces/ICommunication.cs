/*
 * Byte-level connection contract; the delegate passes an opened connection to subscribers, as
 * ICommunicationServer's OnConnectionOpen event does.
 */
using System;

namespace Shared.Base.Stream.Interfaces
{
    public delegate void ConnectionOpenDelegate(ICommunication client);

    public interface ICommunication : IDisposable
    {
        void Send(byte[] data);
        byte[] Read(int extraTimeout = 0);
        void Connect(string ipAddress = null);
    }
}
