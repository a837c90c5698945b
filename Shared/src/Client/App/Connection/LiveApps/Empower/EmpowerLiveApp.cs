/*
 * Wires up one UI connection. The constructor builds an EmpowerActionCenter over the shared action
 * center, an incoming-contract handler exposed as the JSON-RPC service, and an outgoing-contract
 * handler that sends through the given worker. Ready passes on the stored ready parameters,
 * WaitDisconnect blocks on the worker, and Shutdown asks the client to shut down. Dispose releases
 * the parts from the action-center adapter to the worker, so the event handlers are detached
 * before the RPC worker is disposed.
 */
using System;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public class EmpowerLiveApp : IDisposable
    {
        public bool IsMainConnection { get; }
        public IJsonRpcService JsonRpcService { get; }

        private readonly ReadyParams _readyParams;
        private readonly JsonRpcWorker _jsonRpcWorker;
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;
        private readonly EmpowerOutgoingContractLogic _outgoingContractLogic;
        private readonly EmpowerActionCenter _empowerActionCenter;

        public EmpowerLiveApp(
            JsonRpcWorker jsonRpcWorker,
            IActionCenterConsumer actionCenter,
            ReadyParams readyParams,
            bool isMainConnection)
        {
            _readyParams = readyParams;
            // LiveAppHandler reads this flag at teardown to decide whether the disconnect frees
            // the main slot and may shut the client down.
            IsMainConnection = isMainConnection;
            _jsonRpcWorker = jsonRpcWorker;

            _empowerActionCenter = new EmpowerActionCenter(actionCenter);
            _incomingContractLogic = new EmpowerIncomingContractLogic(_empowerActionCenter);
            JsonRpcService = new EmpowerRpcService(_incomingContractLogic);

            var empowerContractSender = new EmpowerContractSender(_jsonRpcWorker);
            _outgoingContractLogic = new EmpowerOutgoingContractLogic(_empowerActionCenter, empowerContractSender);
        }

        public void Ready()
        {
            _empowerActionCenter.Ready(_readyParams);
        }

        public void UpgradeService()
        {
            // Installs this app's incoming-contract service on the worker.
            _jsonRpcWorker.UpgradeService(JsonRpcService);
        }

        public void WaitDisconnect()
        {
            _jsonRpcWorker.WaitForDisconnect();
        }

        public void Shutdown()
        {
            _empowerActionCenter.ShutdownClient();
        }

        public void Dispose()
        {
            _empowerActionCenter.Dispose();
            _incomingContractLogic.Dispose();
            _outgoingContractLogic.Dispose();
            _jsonRpcWorker.Dispose();
        }
    }
}
