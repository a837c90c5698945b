/*
 * Listens on a loopback TCP port and hands each accepted socket, wrapped as SocketCommunication,
 * to the OnConnectionOpen subscribers. Start opens the listener and then runs an accept loop on a
 * long-running thread. With quitOnConnectionLost, which defaults to true, the loop ends after the
 * first connection. A SocketException while still running is logged and a new listener is opened
 * on the same port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Utility.Thread;

namespace Shared.Openssl.Server
{
    public class TcpSocketListener : ICommunicationServer
    {
        private readonly int _port;
        private TcpListener _tcpListener;
        private LongThreadHandle _acceptTask;
        private readonly string _name;
        private readonly bool _quitOnConnectionLost;

        /// <summary>
        /// This is the accept loop's condition. Dispose clears it, and so does the first accept
        /// when quitOnConnectionLost is set.
        /// </summary>
        private bool _running;

        public TcpSocketListener(int port, string name, bool quitOnConnectionLost = true)
        {
            _name = name;
            _quitOnConnectionLost = quitOnConnectionLost;
            _port = port;
        }

        public event ConnectionOpenDelegate OnConnectionOpen;

        public void Dispose()
        {
            Log.Debug("dispose " + _name);
            // Clearing the flag before stopping matters: Stop makes a blocked AcceptSocket throw,
            // and with the flag already false the catch does not reopen the listener.
            _running = false;
            try
            {
                _tcpListener?.Server.Shutdown(SocketShutdown.Both);
            }
            catch
            {
                // ignored
            }
            _tcpListener?.Stop();
            // Waiting for the accept thread to finish means Dispose does not return while a
            // handler from the loop is still running.
            _acceptTask?.Wait();
            _tcpListener = null;
        }

        public void Start()
        {
            StartNewListener();
            _acceptTask = StartAcceptTask();
        }

        private LongThreadHandle StartAcceptTask()
        {
            _running = true;
            return LongThread.Run(() => {
                while (_running)
                {
                    try
                    {
                        var socket = _tcpListener.AcceptSocket();
                        // Event handlers run synchronously on the accept thread, so a slow handler
                        // delays the next accept.
                        NotifyOnConnectionOpen(new SocketCommunication(socket, _name));
                        if (_quitOnConnectionLost)
                        {
                            _running = false;
                            break;
                        }
                    }
                    catch (SocketException exception)
                    {
                        if (_running)
                        {
                            Log.Warn("Listener stopped working unexpectedly: " + exception.Message);
                            StartNewListener();
                        }
                    }
                }
            }, _name + " TCP Socket Listener");
        }

        private void StartNewListener()
        {
            try
            {
                Log.Debug("start before listen " + _name);
                // Only loopback connections are accepted. ReuseAddress lets the port be bound
                // again while an earlier socket on it is still closing.
                _tcpListener = new TcpListener(new IPEndPoint(IPAddress.Loopback, _port));
                _tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.ReuseAddress, true);
                _tcpListener.Start();
                Log.Debug("start after listen " + _name);
            }
            catch (SocketException e)
            {
                Log.Fatal($"Couldn't listen to port: {_port} due to {e}");
                // A bind failure is rethrown as an IOException that names the port; the original
                // SocketException is only logged.
                throw new IOException($"Couldn't listen to port: {_port}");
            }
            catch (Exception e)
            {
                Log.Fatal($"error while starting new listener: {e}");
                throw;
            }
        }

        public void NotifyOnConnectionOpen(ICommunication socket)
        {
            OnConnectionOpen?.Invoke(socket);
        }
    }
}
