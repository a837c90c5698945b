/*
 * Exposes the updater over a named pipe: each opened connection is wrapped as a line-based message
 * stream and served by a JSON-RPC worker whose service calls the shared Installer. Start only
 * begins listening; workers appear as clients connect. Dispose closes the pipe server and the
 * current worker under a lock.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Debug;
using Windows.Shared.Pipe;

namespace Windows.Updater.Service
{
    public class UpdaterPipeServer : IDisposable
    {
        private readonly Installer _installer;
        private readonly ICommunicationServer _pipeServer;
        /// <summary>
        /// Holds the worker of the most recent connection; each new connection replaces this
        /// reference.
        /// </summary>
        private JsonRpcWorker _jsonRpcWorker;

        private readonly object _lock = new object();

        public UpdaterPipeServer(Installer installer, string pipeName, string debugName)
        {
            _installer = installer;
            // Access to the pipe is governed by the factory's user access rule.
            var pipeServerFactory = new PipeServerFactory(pipeName, PipeServerFactory.UserAccessRule, debugName);
            _pipeServer = pipeServerFactory.Create(false);
            _pipeServer.OnConnectionOpen += PipeServerOnConnectionOpen;
        }

        public void Start()
        {
            _pipeServer.Start();
        }

        private void PipeServerOnConnectionOpen(ICommunication communication)
        {
            // Messages are framed as text lines before reaching the JSON-RPC worker.
            var textCommunication = new TextLineStreamToMessageCommunication(communication);
            _jsonRpcWorker = new JsonRpcWorker(
                new ClientJsonRpcService(_installer),
                textCommunication,
                "pipeCommunication",
                true);
            _jsonRpcWorker.Start();
        }

        public void Dispose()
        {
            // The lock keeps concurrent Dispose calls from disposing the worker twice; after the
            // first call the reference is null, so later calls skip it.
            lock (_lock)
            {
                _pipeServer?.Dispose();
                _jsonRpcWorker?.Dispose();
                _jsonRpcWorker = null;
            }
        }
    }
}
