using System.Collections.Generic;
using System.IO.Pipes;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Service;
using Shared.Debug;
using Shared.Utility.Thread;
using Windows.Shared.Pipe.Interfaces;

namespace Windows.Shared.Pipe
{
    /// <summary>
    /// Serves the UI on a named pipe: each connection becomes a live app of the action center.
    /// With an allowed user, only that user's UI is let in.
    /// </summary>
    public class PipeServiceListener : IServiceListener, IPipeStreamTransceiver
    {
        private readonly ICommunicationServer _server;
        private readonly LiveAppHandler _liveAppHandler;

        public PipeServiceListener(ActionCenter actionCenter, string pipeName, bool quitOnConnectionLost, string debugName, bool useLimitedRpc, string allowedUser)
        {
            _liveAppHandler = new LiveAppHandler(actionCenter, quitOnConnectionLost, useLimitedRpc);
            _server = new PipeServerFactory(pipeName, new List<PipeAccessRule> { PipeServerFactory.UserAccessRule }, debugName, allowedUser).Create(false);
            _server.OnConnectionOpen += OnConnectionOpen;
        }

        public event PipeStreamOpenDelegate OnPipeStreamOpen;

        public void Start()
        {
            _server.Start();
        }

        /// <summary>
        /// Each UI gets its own thread: the handshake waits for the UI's "ready".
        /// </summary>
        private void OnConnectionOpen(ICommunication communication)
        {
            OnPipeStreamOpen?.Invoke((PipeCommunication)communication);
            LongThread.Run(() =>
            {
                if (_liveAppHandler.CreateLiveApp(new TextLineStreamToMessageCommunication(communication)) == null)
                {
                    Log.Warn("A UI connected but did not get ready.");
                    communication.Dispose();
                }
            }, "UI pipe connection");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool killConnections)
        {
            _server.Dispose();
            _liveAppHandler.Dispose(killConnections);
        }
    }
}
