using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.Rpc.Interfaces;
using Shared.Debug;
using Windows.Shared.Pipe.Interfaces;

namespace Windows.Shared.Pipe
{
    /// <summary>
    /// One connected named pipe, either end. A lost or disposed pipe raises OnDisconnected once.
    /// </summary>
    public class PipeCommunication : ICommunication, IPipeStream
    {
        private const int BufferSize = 16 * 1024;
        private readonly PipeStream _pipe;
        private readonly string _debugName;
        private int _disconnected;

        public PipeCommunication(PipeStream pipe, string debugName)
        {
            _pipe = pipe;
            _debugName = debugName;
        }

        public event DisconnectedDelegate OnDisconnected;

        /// <summary>
        /// The user name of the client at the other end of a server pipe.
        /// </summary>
        public string ClientUserName => ((NamedPipeServerStream)_pipe).GetImpersonationUserName();

        public void Connect(string ipAddress = null)
        {
        }

        public void Impersonate(ImpersonateScope scope)
        {
            ((NamedPipeServerStream)_pipe).RunAsClient(() => scope());
        }

        public void Send(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public byte[] Read(int extraTimeout = 0)
        {
            var buffer = new byte[BufferSize];
            var count = Read(buffer, 0, buffer.Length);
            var data = new byte[count];
            Array.Copy(buffer, data, count);
            return data;
        }

        public void Write(byte[] data, int offset, int length)
        {
            try
            {
                _pipe.Write(data, offset, length);
                _pipe.Flush();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Log.Debug($"Write [{_debugName}]: connection lost. {e.Message}");
                Dispose();
                throw new IOException("Connection lost.");
            }
        }

        /// <summary>
        /// Blocks until data arrives; a closed pipe throws IOException.
        /// </summary>
        public int Read(byte[] buffer, int offset, int length)
        {
            var count = 0;
            try
            {
                count = _pipe.Read(buffer, offset, length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Log.Debug($"Read [{_debugName}]: {e.Message}");
            }
            if (count > 0)
            {
                return count;
            }
            Dispose();
            throw new IOException("Connection lost.");
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disconnected, 1) != 0)
            {
                return;
            }
            try
            {
                _pipe.Dispose();
            }
            catch (Exception e)
            {
                Log.Debug($"Dispose [{_debugName}]: {e.Message}");
            }
            OnDisconnected?.Invoke();
        }
    }
}
