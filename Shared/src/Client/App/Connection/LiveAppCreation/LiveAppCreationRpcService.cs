/*
 * JSON-RPC service used before the live app exists: ready turns its JSON parameters into
 * ReadyParams and hands them to LiveAppCreationCommunication.CreateLiveApp, and on_error only logs
 * the code and message it receives.
 */
using Newtonsoft.Json.Linq;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveAppCreation
{
    public class LiveAppCreationRpcService : IJsonRpcService
    {
        private readonly LiveAppCreationCommunication _liveAppCreationCommunication;

        public LiveAppCreationRpcService(LiveAppCreationCommunication liveAppCreationCommunication)
        {
            _liveAppCreationCommunication = liveAppCreationCommunication;
        }

        /// <summary>
        /// appTypeString is only logged; a JSON object such as {"autoLogin": true} maps to
        /// ReadyParams.AutoLogin through its DataMember name.
        /// </summary>
        public void ready(string appTypeString, JObject readyParams)
        {
            Log.Info($"Received ready: {appTypeString}");

            // When readyParams is missing, the defaults are passed on.
            _liveAppCreationCommunication.CreateLiveApp(readyParams?.ToObject<ReadyParams>() ?? new ReadyParams());
        }
        
        public void on_error(long code, string message)
        {
            Log.Error($"Error received with code '{code}' and message '{message}'");
        }
    }
}
