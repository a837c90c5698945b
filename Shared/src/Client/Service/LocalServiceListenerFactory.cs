using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Openssl.Server;
using Shared.Utility.Thread;
using Shared.Websocket.Server;

namespace Shared.Client.Service
{
    /// <summary>
    /// Serves the UI over a websocket on 127.0.0.1:port.
    /// </summary>
    public class LocalServiceListenerFactory : IServiceListenerFactory
    {
        private readonly ushort _port;
        private readonly bool _quitOnConnectionLost;
        private readonly ActionCenter _actionCenter;

        public LocalServiceListenerFactory(ushort port, bool quitOnConnectionLost, ActionCenter actionCenter)
        {
            _port = port;
            _quitOnConnectionLost = quitOnConnectionLost;
            _actionCenter = actionCenter;
        }

        public IServiceListener CreateServiceListener()
        {
            return new LocalServiceListener(_port, new LiveAppHandler(_actionCenter, _quitOnConnectionLost));
        }

        private class LocalServiceListener : IServiceListener
        {
            private readonly TcpSocketListener _listener;
            private readonly LiveAppHandler _liveAppHandler;

            public LocalServiceListener(ushort port, LiveAppHandler liveAppHandler)
            {
                _liveAppHandler = liveAppHandler;
                _listener = new TcpSocketListener(port, "UI websocket", false);
                _listener.OnConnectionOpen += OnConnectionOpen;
            }

            public void Start()
            {
                _listener.Start();
            }

            /// <summary>
            /// Each UI gets its own thread: the handshake waits for the UI's "ready".
            /// </summary>
            private void OnConnectionOpen(ICommunication communication)
            {
                LongThread.Run(() =>
                {
                    var websocket = new WebsocketServerConnection(communication, "UI");
                    websocket.Start();
                    if (_liveAppHandler.CreateLiveApp(websocket) == null)
                    {
                        Log.Warn("A UI connected but did not get ready.");
                        websocket.Dispose();
                    }
                }, "UI websocket connection");
            }

            public void Dispose()
            {
                Dispose(true);
            }

            public void Dispose(bool killConnections)
            {
                _listener.Dispose();
                _liveAppHandler.Dispose(killConnections);
            }
        }
    }
}
