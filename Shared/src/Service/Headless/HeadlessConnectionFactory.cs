/*
 * Creates a new HeadlessJsonRpcService for each connection. Every instance shares the single
 * ConfigureParser and ServiceUiHandler passed to the factory, so stored configuration and status
 * state are common to all connections.
 */
using Shared.Service.Configurator;
using Shared.Service.Interfaces;

namespace Shared.Service.Headless
{
    public class HeadlessConnectionFactory : IJsonRpcServiceOnConnectionFactory
    {
        private readonly ConfigureParser _configureParser;
        private readonly ServiceUiHandler _serviceUiHandler;

        public HeadlessConnectionFactory(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler)
        {
            _configureParser = configureParser;
            _serviceUiHandler = serviceUiHandler;
        }

        public Communication.JsonRpc.Interfaces.IJsonRpcService CreateService()
        {
            return new HeadlessJsonRpcService(_configureParser, _serviceUiHandler);
        }
    }
}
