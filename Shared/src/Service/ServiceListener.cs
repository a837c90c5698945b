/*
 * Accepts connections and serves JSON-RPC on each of them. Start builds a communication server
 * from the factory, subscribes to its connection-open event and then starts it. For every opened
 * connection, the stream is split into line-based messages, and a JsonRpcWorker is started over a
 * new service instance from the service factory. Workers are not kept here, so Dispose only
 * disposes the server.
 */
using System;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Debug;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    public class ServiceListener : IDisposable
    {
        private readonly IServiceServerCommunicationFactory _communicationServerFactory;
        private readonly IJsonRpcServiceOnConnectionFactory _serviceFactory;
        private ICommunicationServer _communicationServer;

        public ServiceListener(IServiceServerCommunicationFactory communicationServerFactory, IJsonRpcServiceOnConnectionFactory serviceFactory)
        {
            _communicationServerFactory = communicationServerFactory;
            _serviceFactory = serviceFactory;
        }

        public void Dispose()
        {
            _communicationServer?.Dispose();
        }

        public void Start()
        {
            _communicationServer = _communicationServerFactory.Create(false);
            // The handler is attached before Start so that connections opened right after starting
            // are also served.
            _communicationServer.OnConnectionOpen += OnConnectionOpen;
            _communicationServer.Start();
        }

        private void OnConnectionOpen(ICommunication communication)
        {
            var communicationMessagePerLine = new TextLineStreamToMessageCommunication(communication);
            // Each connection gets its own service instance, so no service state is shared between
            // connections.
            var jsonRpcServer = new JsonRpcWorker(_serviceFactory.CreateService(), communicationMessagePerLine, "pipeCommunication");
            jsonRpcServer.Start();
        }
    }
}
