/*
 * Serves configuration requests over JSON-RPC and delegates parsing and storage to the
 * ConfigureParser. get_config only reads the stored configuration. remove_config, send_config and
 * request_reload each pass through ReloadService, which reloads the config handler and then calls
 * the subclass's Logout. Subclasses supply get_status, on_error and Logout, and can set
 * IgnoreAuthenticationParameters, which get_config forwards to the parser.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Shared.Utility.Json;

namespace Shared.Service
{
    public abstract class ConfiguratorJsonRpcService : IJsonRpcService
    {
        private readonly ConfigureParser _configureParser;
        private readonly IServiceConfigHandler _configHandler;

        // The GUI doesn't need authentication parameters. There is no login in GUI possible so
        // we don't have to log out on configureParams.
        protected bool IgnoreAuthenticationParameters = false;

        /// <summary>
        /// Called by ReloadService on every config removal, submission or reload request.
        /// </summary>
        protected abstract void Logout();

        protected ConfiguratorJsonRpcService(ConfigureParser configureParser, IServiceConfigHandler configHandler)
        {
            _configureParser = configureParser;
            _configHandler = configHandler;
        }

        public abstract StatusContract get_status();
        public StoredConfigurationContract get_config()
        {
            Log.Info("Received get config request");

            return _configureParser.GetConfig(IgnoreAuthenticationParameters);
        }

        public GenericContract remove_config()
        {
            Log.Info("Received request to remove config");

            var result = _configureParser.RemoveConfig();

            // Each change to the config reloads the handler and then logs out, so the session
            // never runs on the old config.
            ReloadService();

            return result;
        }

        public ConfigurationResponseContract send_config(JContainer configurationObject)
        {
            Log.Info("Received requested configuration");

            // The raw JSON container is converted to a typed contract before the parser sees it.
            var configObject = Serializer.ToTypeFromObject<ConfigurationContract>(configurationObject);

            var parseResult = _configureParser.ParseConfigureParams(configObject);

            // The reload runs even when every parsed result failed.
            ReloadService();

            var response = new ConfigurationResponseContract
                           {
                               Success = parseResult.Any(result => result.Success),
                               Results = parseResult
                           };

            return response;
        }

        public GenericContract request_reload()
        {
            Log.Info("Received reload request");

            ReloadService();

            // Always reports success; an exception thrown by Reload or Logout propagates instead.
            return new GenericContract
                   {
                       Success = true
                   };
        }

        private void ReloadService()
        {
            _configHandler.Reload();
            Logout();
        }

        public abstract void on_error(long code, string message);
    }
}
