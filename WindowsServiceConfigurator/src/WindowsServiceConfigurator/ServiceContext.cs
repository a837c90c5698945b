/*
 * Sends configurator requests to the service as JSON-RPC and returns the typed responses. Each
 * public method names one remote method and calls FetchContract, which opens a new connection from
 * the factory and starts a worker on it. It sends a single request, waits for the deserialized
 * result and disposes the worker before returning. No connection or state is kept between calls
 * apart from the factory.
 */
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Shared.Utility.Json;
using System;

namespace WindowsServiceConfigurator
{
    internal class ServiceContext
    {
        private readonly ITextCommunicationFactory _configuratorCommunicationFactory;

        public ServiceContext(ITextCommunicationFactory configuratorCommunicationFactory)
        {
            _configuratorCommunicationFactory = configuratorCommunicationFactory;
        }

        public ConfigurationResponseContract SendConfiguration(ConfigurationContract contract)
        {
            return FetchContract<ConfigurationResponseContract>("send_config", contract);
        }

        public GenericContract RemoveConfig()
        {
            return FetchContract<GenericContract>("remove_config");
        }

        public GenericContract RequestReload()
        {
            return FetchContract<GenericContract>("request_reload");
        }

        public StoredConfigurationContract GetConfig()
        {
            return FetchContract<StoredConfigurationContract>("get_config");
        }

        public StatusContract FetchStatus()
        {
            return FetchContract<StatusContract>("get_status");
        }

        /// <summary>
        /// Called once per public request; the worker is created and disposed within the call, so a
        /// later request always gets a fresh connection.
        /// </summary>
        private T FetchContract<T>(string method, object contract = null)
        {
            try
            {
                Log.Info("Connecting to the headless service.");
                using (var jsonRpcServer = new JsonRpcWorker(new NullJsonRpcService(), _configuratorCommunicationFactory.Create(), "contractFetcher"))
                {
                    jsonRpcServer.Start();

                    Log.Info($"Connection succeeded. Sending {method} request.");

                    // Without a payload the request is sent through RequestWithObject; otherwise
                    // the contract object is passed as the request parameters.
                    var result = contract == null ? jsonRpcServer.RequestWithObject<T>(method) : jsonRpcServer.Request<T>(method, contract);
                    Log.Info("Response received.");
                    Log.Debug($"Returned JSON '{Serializer.ToJson(result)}'");

                    return result;
                }
            }
            catch (AggregateException e)
            {
                Log.Warn($"Unexpected error: '{e.Message}'");
                throw e.InnerException ?? e;
            }
        }
    }
}
