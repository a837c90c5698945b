/*
 * Implements ICommunication over a plain .NET TCP Socket. It either wraps an already connected
 * socket, as the listener does, or creates an IPv4 socket for a URL and connects it within a
 * timeout. Send and Read each make one blocking socket call. A short send, a zero-byte read or a
 * SocketException disposes the socket and throws IOException. Dispose sets the socket to null and
 * nothing recreates it, so the instance cannot be used again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;

namespace Shared.Openssl
{
    public class SocketCommunication : ICommunication
    {
        private readonly string _debugName;
        private readonly Uri _url;
        /// <summary>
        /// Timeout in milliseconds. The timed constructors take seconds and multiply by 1000,
        /// defaulting to 10000. The two-argument constructor leaves it at 0.
        /// </summary>
        private readonly int _timeout;
        private Socket _socket;

        public SocketCommunication(Socket socket, string debugName)
        {
            _socket = socket;
            _debugName = debugName;
        }

        public SocketCommunication(Socket socket, int? timeout, string debugName)
            : this(socket, debugName)
        {
            // A null timeout stays null through the multiplication and becomes 10000; for example,
            // 5 becomes 5000.
            this._timeout = (timeout * 1000) ?? 10000;
        }

        public SocketCommunication(Uri url, int? timeout, string debugName)
        {
            _url = url;
            _timeout = (timeout * 1000) ?? 10000;
            // Only the send timeout is set. With the default receive timeout, Read blocks until
            // data arrives or the connection closes.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { SendTimeout = _timeout};
            _debugName = debugName;
        }

        public void Connect(string ipAddress = null)
        {
            // This needs an instance built from a URL, since it reads _url. An ipAddress replaces
            // the host but keeps the URL's port.
            Connect(new DnsEndPoint(ipAddress ?? _url.Host, _url.Port));
        }

        public void Connect(EndPoint endPoint)
        {
            if (_socket == null)
                throw new IOException("No socket?");

            if (_socket.Connected)
            {
                throw new InvalidOperationException("There is already existing handle.");
            }

            IAsyncResult ar;
            var e = endPoint as DnsEndPoint;
            // A DnsEndPoint is connected by host and port, so the socket resolves the name itself.
            // Other endpoints are passed as they are.
            if (e != null)
            {
                ar = _socket.BeginConnect(e.Host, e.Port, null, null);
            }
            else
            {
                ar = _socket.BeginConnect(endPoint, null, null);
            }
            // connected is false when the wait ran past _timeout without the connect finishing.
            bool connected = ar.AsyncWaitHandle.WaitOne(_timeout);
            try
            {
                // Errors from EndConnect are logged and raised as an IOException. A timeout also
                // throws below.
                _socket.EndConnect(ar);
            }
            catch (SocketException exception)
            {
                Log.Debug("Connect [" + _debugName + "] Exception: " + exception.Message);
                throw new IOException("Connection failed.", exception);
            }

            // A timeout with no error from EndConnect is still reported as a failed connection.
            if (!connected)
            {
                Log.Debug("Connect [" + _debugName + "]: Connection failed.");
                throw new IOException("Connection failed.");
            }
        }

        /// <summary>
        /// Shutdown and close errors are ignored, for example on a socket that never connected. The
        /// finally block sets the socket to null, so a second Dispose does nothing and later Send
        /// or Read calls throw "not connected".
        /// </summary>
        public void Dispose()
        {
            if (_socket != null)
            {
                try
                {
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Close();
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    _socket = null;
                }
            }
        }

        public void Send(byte[] data)
        {
            if (_socket == null || !_socket.Connected)
            {
                throw new IOException("Socket is not connected.");
            }

            try
            {
                // A blocking Send that reports fewer bytes than requested is treated as a lost
                // connection.
                var octetsWritten = this._socket.Send(data);
                if (octetsWritten != data.Length)
                {
                    Dispose();
                    Log.Debug($"Send [{_debugName}]: error octetswritten '{octetsWritten}' not equal to data.Length '{data.Length}'");
                    throw new IOException("Connection lost.");
                }
            }
            catch (SocketException exception)
            {
                Dispose();
                Log.Debug("Send [" + _debugName + "]: Connection died. " + exception.Message);
                throw new IOException("Connection lost.");
            }
        }

        public byte[] Read(int extraTimeout = 0)
        {
            if (_socket == null || !_socket.Connected)
            {
                Log.Debug("Read [" + _debugName + "]: Tried to read on a closed socket.");
                throw new IOException("Socket is not connected.");
            }

            // One Receive returns at most 16 KiB, so callers read again until a message is
            // complete.
            const int bufferSize = 16 * 1024; // 16 kB
            var receivedBuffer = new byte[bufferSize];
            
            try
            {
                var octetsRead = this._socket.Receive(receivedBuffer);
                // Zero bytes from Receive means the peer closed the connection, so the method
                // falls through to dispose and throw.
                if (octetsRead > 0) {
                    byte[] data = new byte[octetsRead];
                    Array.Copy(receivedBuffer, data, octetsRead);
                    return data;
                }
                Log.Debug($"Read [{_debugName}]: Connection failed: octetsRead '{octetsRead}'. closing...");
            }
            catch (SocketException exception)
            {
                Log.Debug("Read [" + _debugName + "]: Connection died. " + exception.Message);
            }

            // Both a zero-byte read and a SocketException end here with the socket disposed.
            Dispose(); // Can't recover. (socket() should be called again, for recovering)
            throw new IOException("Connection lost.");
        }
    }
}
