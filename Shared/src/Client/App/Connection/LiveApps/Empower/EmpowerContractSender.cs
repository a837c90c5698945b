/*
 * Sends model contracts to the UI as the JSON-RPC method setModel through the given worker,
 * requesting a bool result.
 */
using System.IO;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Communication.JsonRpc;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public class EmpowerContractSender
    {
        private readonly JsonRpcWorker _jsonRpc;

        public EmpowerContractSender(JsonRpcWorker jsonRpc)
        {
            _jsonRpc = jsonRpc;
        }
        
        public void SendSetModel(SetModelContract contract)
        {
            SendContract("setModel", contract);
        }

        private void SendContract(string method, SetModelContract contract)
        {            
            try
            {
                // The returned bool is discarded. An IOException is logged instead of thrown, so a
                // failed send never reaches the caller; other exceptions still propagate.
                _jsonRpc.RequestWithObject<bool>(method, contract);
            }
            catch (IOException e)
            {
                Log.Error("Sending empower contract failed: " + e.Message);
            }
        }
    }
}
