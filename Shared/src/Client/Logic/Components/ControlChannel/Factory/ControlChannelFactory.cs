/*
 * Builds a control-channel client for one site and gateway and wires its helpers.
 * CreateControlChannelClient opens a text communication for the site, wraps it in a JsonRpcWorker
 * with an RPC service, builds the ControlChannelClient, and starts the worker. It then attaches a
 * ControlChannelReceiver and a ControlChannelStatusProvider to that client and keeps them in
 * fields. CleanUp disposes those two helpers, so it must follow a CreateControlChannelClient call.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel.Factory
{
    public class ControlChannelFactory : IControlChannelFactory
    {
        private readonly int _apiVersion;
        private readonly ITextMessageCommunicationFactory _communicationFactory;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ISiteStatusProvider _statusProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly string _siteName;
        private readonly string _gatewayName;
        /// <summary>
        /// Both helper fields are replaced on every create call; CleanUp only reaches the most
        /// recent pair.
        /// </summary>
        private ControlChannelReceiver _controlChannelReceiver;
        private ControlChannelStatusProvider _controlChannelStatusProvider;

        public Uri ControlChannelUrl { get; }

        public ControlChannelFactory(
            int apiVersion,
            string siteName,
            string gatewayName,
            ITextMessageCommunicationFactory communicationFactory,
            IRemedyConsumer remedyConsumer,
            ISiteStatusProvider statusProvider,
            ITokenProvider tokenProvider,
            Uri controlChannelUrl)
        {
            _apiVersion = apiVersion;
            _communicationFactory = communicationFactory;
            _remedyConsumer = remedyConsumer;
            _statusProvider = statusProvider;
            _tokenProvider = tokenProvider;
            _siteName = siteName;
            _gatewayName = gatewayName;
            ControlChannelUrl = controlChannelUrl;
        }

        public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
        {
            Log.Debug($"controlChannelUrl '{ControlChannelUrl}'");

            ControlChannelClientRpcService controlChannelClientRpcService =
                new ControlChannelClientRpcService();

            // If the communication factory throws here, nothing else is created or started.
            ITextMessageCommunication comm = _communicationFactory.CreateTextMessageCommunication(_siteName);
            var worker = new JsonRpcWorker(controlChannelClientRpcService, comm, $"{ControlChannelUrl.Host} Control Channel", true);
            var controlChannelClient = new ControlChannelClient(worker, controlChannelClientRpcService, _apiVersion);

            // The worker starts before the receiver and status provider are subscribed to the
            // client.
            worker.Start();

            _controlChannelReceiver = new ControlChannelReceiver(_gatewayName, controlChannelClient, _remedyConsumer, _tokenProvider);
            // The site name serves as the site id and the gateway name as the gateway id for
            // matching status events.
            _controlChannelStatusProvider = new ControlChannelStatusProvider(_siteName, _gatewayName, gatewayLogic, controlChannelClient, _statusProvider);

            return controlChannelClient;
        }

        public void CleanUp()
        {
            _controlChannelReceiver.Dispose();
            _controlChannelStatusProvider.Dispose();
        }
    }
}
