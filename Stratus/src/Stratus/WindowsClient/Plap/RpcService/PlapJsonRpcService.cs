/*
 * Serves the PLAP login flow over JSON-RPC: configuration and status checks, initialization,
 * login, onboarding, logout and an LDAP reachability check. Most actions delegate to
 * PlapLoginHandler, while IPlapSessionConsumer is consulted and updated around login and logout.
 * The domain from the last login request is kept in _domain and used by check_ldap_connection.
 * That method runs the LDAP test as a background task that clients poll.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Service;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Stratus.WindowsClient.Plap.RpcService.Contracts;
using Stratus.WindowsClient.Plap.RpcService.Interfaces;
using Windows.Shared.Ldap;

namespace Stratus.WindowsClient.Plap.RpcService
{
    /// <summary>
    /// This class defines what actions are available through Json Rpc server
    /// the method will be called with its name, and it will pass all parameter to the controller with the same rame.
    /// To create a new action just create a new public method in this class
    /// </summary>
    internal class PlapJsonRpcService : ConfiguratorJsonRpcService
    {
        private readonly PlapLoginHandler _plapLoginHandler;
        private readonly ConfigureParser _configureParser;
        private readonly IPlapSessionConsumer _plapSessionConsumer;
        /// <summary>
        /// Shared across polls; null before the first check and after a forced reset.
        /// </summary>
        private Task<bool> _checkLdapTask;
        /// <summary>
        /// Set by request_login and cleared by request_initialize; the LDAP task reads it when it
        /// runs, not when the task is created.
        /// </summary>
        private string _domain;

        public PlapJsonRpcService(PlapLoginHandler plapLoginHandler, ConfigureParser configureParser, IPlapSessionConsumer plapSessionConsumer) : base(configureParser, plapLoginHandler)
        {
            _plapLoginHandler = plapLoginHandler;
            _configureParser = configureParser;
            _plapSessionConsumer = plapSessionConsumer;
            IgnoreAuthenticationParameters = true;
        }

        public GenericContract check_config()
        {
            Log.Info("Received request to check config");
            // Success is true only when both the controller URL and the provider report
            // Configured.
            var controllerSet = _configureParser.GetControllerUrlResponse().Configured && _configureParser.GetProviderResponse().Configured;
            return new GenericContract { Success = controllerSet };
        }

        public StatusContract request_initialize(string username, string domain)
        {
            Log.Info("Received request to initialize");
            // After this reset, an LDAP check made before the next login request tests a null
            // domain.
            _domain = null;
            return new StatusContract { Status = _plapLoginHandler.Initialize(username, domain, _plapSessionConsumer.PlapUser, _plapSessionConsumer.UserPlapSessionIsActive).ToString() };
        }

        public StatusContract check_initialize(string username, string domain)
        {
            Log.Info("Received request to check if service is initialized");
            // username and domain are accepted but not used.
            return new StatusContract { Status = _plapLoginHandler.IsInitialized().ToString() };
        }

        public GenericContract request_login(string username, string domain, string password)
        {
            Log.Info("Recieved login request for '" + username + "'");
            var returnContract = new GenericContract { Success = false };
            _domain = domain;

            // With a session already active, Success stays false and Login is never called.
            if (_plapSessionConsumer.UserPlapSessionIsActive)
            {
                Log.Info("User is already logged in, skipping action");
                return returnContract;
            }

            // The consumer is told about the user before Login runs, whatever Login then returns.
            _plapSessionConsumer.LoggedInPlapUser(username, domain);
            returnContract.Success = _plapLoginHandler.Login(new Credentials(username, password));
            return returnContract;
        }

        public GenericContract request_onboarding(string pin)
        {
            return new GenericContract { Success = _plapLoginHandler.Onboard(pin) };
        }

        public LoginContract get_login_status()
        {
            Log.Info("Received request to get login status");
            return _plapLoginHandler.GetPlapLoginContract();
        }

        public GenericContract check_ldap_connection(bool forceKill)
        {
            Log.Info($"Received request to check LDAP connection for domain '{_domain}' with force kill set to '{forceKill}'");
            if (forceKill)
            {
                // An ongoing request was canceled. Release the resources and start from the beginning
                Log.Info("Stop any ongoing LDAP check");
                // Task.Dispose throws for a task that has not completed, so only a finished task
                // is disposed; a running one is dropped and keeps running.
                if (_checkLdapTask != null && _checkLdapTask.IsCompleted)
                {
                    _checkLdapTask.Dispose();
                }
                _checkLdapTask = null;
            }

            // A new check starts when none exists or the last one finished with false; a running
            // task, or one that finished with true, is kept. Example: the first poll starts a task
            // and returns false, and polls during the run also return false. Once the task ends
            // with true, every later poll returns true until forceKill.
            if (_checkLdapTask == null || (_checkLdapTask.IsCompleted && !_checkLdapTask.Result))
            {
                Log.Info("Start a new LDAP check");
                // Task was never started or has been completed. Create a new task to check LDAP connection
                _checkLdapTask = Task.Factory.StartNew(() =>
                {
                    return Queries.IsConnected(_domain);
                });
            }

            // Result is read only after IsCompleted, so this call does not block on the LDAP
            // query.
            return new GenericContract { Success = _checkLdapTask.IsCompleted && _checkLdapTask.Result };
        }

        public override StatusContract get_status()
        {
            Log.Info("Received request to get status");
            // Errors is never null: it holds SetupError when one is set and is empty otherwise.
            return new StatusContract
            {
                Status = _plapLoginHandler.PlapStatus,
                Errors = _plapLoginHandler.SetupError != null ? new List<string> { _plapLoginHandler.SetupError } : new List<string>()
            };
        }

        public GenericContract request_logout()
        {
            Log.Info("Received request to logout");
            var returnContract = new GenericContract { Success = false };

            // Logout goes ahead only when the consumer reports no active session; otherwise
            // Success stays false.
            if (_plapSessionConsumer.UserPlapSessionIsActive)
            {
                Log.Info("User is already logged in, skipping action");
                return returnContract;
            }

            _plapSessionConsumer.LoggedOutPlapUser();
            returnContract.Success = _plapLoginHandler.RequestLogout();
            return returnContract;
        }

        protected override void Logout()
        {
            // The base class's logout path ignores the result and leaves the session consumer
            // untouched.
            _plapLoginHandler.RequestLogout();
        }

        public override void on_error(long code, string message)
        {
            // Only the message is logged; code is not used.
            Log.Error("Received unhandled error. " + message);
        }
    }
}
