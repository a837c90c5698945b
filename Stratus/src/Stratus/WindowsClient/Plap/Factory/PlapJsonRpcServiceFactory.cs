/*
 * Creates a new `PlapJsonRpcService` for each connection. The login handler and the configure
 * parser are built once in the constructor, and every created service shares them along with the
 * session consumer.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Service.Configurator;
using Shared.Service.Interfaces;
using Stratus.WindowsClient.Plap.RpcService;
using Stratus.WindowsClient.Plap.RpcService.Interfaces;

namespace Stratus.WindowsClient.Plap.Factory
{
    public class PlapJsonRpcServiceFactory : IJsonRpcServiceOnConnectionFactory
    {
        private readonly IPlapSessionConsumer _plapSessionConsumer;
        private readonly PlapLoginHandler _plapLoginHandler;
        private readonly ConfigureParser _configureParser;

        public PlapJsonRpcServiceFactory(
            ActionCenter actionCenter,
            IConfiguratorManager configurationManager,
            IPlapSessionConsumer plapSessionConsumer)
        {
            _plapSessionConsumer = plapSessionConsumer;
            // The parser is tied to the action center's setup settings as they are when this
            // factory is constructed.
            _configureParser = new ConfigureParser(configurationManager, actionCenter.AppSettings.Setup);
            _plapLoginHandler = new PlapLoginHandler(actionCenter, configurationManager);
        }

        public IJsonRpcService CreateService()
        {
            // Each connection gets its own service object, but state kept in the shared login
            // handler or parser is seen by all connections.
            return new PlapJsonRpcService(_plapLoginHandler, _configureParser, _plapSessionConsumer);
        }
    }
}
