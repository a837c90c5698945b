/*
 * Builds and starts the Windows SSO (PLAP) service. The constructor reads the client executable
 * path from the registry, and `CreateConfiguration` reads the UI executable path.
 * `CreateConfiguration` then wires in-memory credential storage, an SSO action center and a
 * `LogicFactory`. A callback on that factory stores the claims handler the logic creates. `Start`
 * reuses that stored handler for the UI pipe listeners and joins a user login context handler, the
 * PLAP service and the Windows service wrapper. `CreateConfiguration` must run before `Start`,
 * because it sets the UI path and the factory that populates the handler.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Cryptography;
using Shared.Debug;
using Microsoft.Win32;
using Shared.Debug.Interfaces;
using Windows.Shared.Logs;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;
using Windows.Shared.Service;
using Windows.Shared.SettingsManagement;
using Stratus.WindowsClient.Application.Interfaces;
using Stratus.WindowsClient.Plap;
using Stratus.WindowsClient.Plap.Configuration;
using Stratus.WindowsClient.Plap.Factory;
using Stratus.WindowsClient.Plap.Login;
using Stratus.WindowsClient.Script;
using Stratus.WindowsClient.SettingsManagement;
using Stratus.WindowsClient.SystemInformation;
using Stratus.WindowsClient.SystemInformation.DeviceId;
using Stratus.WindowsClient.Updater;

namespace Stratus.WindowsClient.Application
{
    public class PlapApplication : IWindowsApplication
    {
        /// <summary>
        /// The client path comes from the registry in the constructor and may be null; it is passed
        /// on to both the shortcut launcher and the login context factory.
        /// </summary>
        private readonly string? _clientPath;
        private string? _uiPath;
        /// <summary>
        /// This is assigned only when the `LogicFactory` invokes the callback given in
        /// `CreateConfiguration`, and `Start` reads it from there.
        /// </summary>
        private PlapUntrustedClaimsHandler? _untrustedClaimsHandler;

        public PlapApplication()
        {
            _clientPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationServiceExecutable, RegistryView.Default);
        }

        public void SetupLog(LogLevel parsedLogLevel)
        {
            Log.Level = parsedLogLevel;
            // Unlike the headless setup, the logger is created before the registry overrides are
            // read.
            Log.Logger = new FileLog(ProgramPaths.GetProgramDataPath("EvsaTix"), "service");
            if (LogUtil.ReadLogLevelRegistry(out var logLevel))
                Log.Level = logLevel;

            // The PLAP-specific registry level is read last, so it wins over both others; for
            // example, parsed Info, general registry Debug and PLAP registry Warning end as
            // Warning.
            if (LogUtil.ReadPlapLogLevelRegistry(out logLevel))
                Log.Level = logLevel;
        }

        public bool UpgradeRequired()
        {
            return true;
        }

        public void PreMigration()
        {
            Migrate.PreMigration(MigrateType.System);
        }

        public void PostMigration()
        {
        }

        public WindowsLogicConfiguration CreateConfiguration()
        {
            _uiPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationUiExecutable, RegistryView.Default);
            // A missing or empty UI path stops configuration entirely: the thread waits 5000 ms,
            // then throws, and nothing below is built.
            if (string.IsNullOrEmpty(_uiPath))
            {
                Thread.Sleep(5000);
                throw new ApplicationException("Could not locate UI install path");
            }

            var scriptHandlers = new List<ScriptExtensionHandler>
            {
                new PowerShellScriptExtension(),
                new VbScriptExtension()
            };

            var keychain = new Keychain("EvsaTixService:");
            // `PlapSecureStorage` keeps credentials in memory only and hands them out once, unlike
            // the `SecureStorage` used in headless mode.
            var secureStorage = new PlapSecureStorage(new CertificateManager("EvsaTix"), keychain);
            var serviceSettingsManager = new ServiceSettingsManager(secureStorage, keychain);
            // Shortcuts are launched through the client executable path read in the constructor.
            var shortcutLauncher = new PlapShortcutLauncher(_clientPath);
            var actionCenter = new ActionCenter(shortcutLauncher, ClientType.Sso);

            var serverFactory = new PipeClientFactory("evsatixdriver", serviceSettingsManager.TimeoutSettings.ConnectionTimeout);

            var config = new AppConfiguration(serviceSettingsManager, secureStorage)
            {
                SystemInformationProvider = new SystemInformationProvider(new RegistryFirstWmicBackup()),
                DemandClaimProvider = new OnDemandClaimProvider(),
                DeviceScriptHandler = new DeviceScriptHandler(serviceSettingsManager, scriptHandlers)
            };

            var versionUpdateLogic = new WindowsPlapVersionUpdateLogic();
            // Always-on mode is fixed to false here, and the last argument is a callback that
            // receives the logic's token provider. That callback builds the claims handler and
            // stores it in `_untrustedClaimsHandler` for later use by `Start`.
            var logicFactory = new LogicFactory(config, serverFactory, actionCenter, versionUpdateLogic, ClientType.Sso, false,
                tokenProvider => _untrustedClaimsHandler = PlapUntrustedClaimsHandler.CreateUntrustedClaimsHandler(actionCenter, config, tokenProvider));

            return new WindowsLogicConfiguration
            {
                ActionCenter = actionCenter,
                AppConfiguration = config,
                LogicFactory = logicFactory,
                ConfiguratorManager = serviceSettingsManager,
                SecureStorage = secureStorage
            };
        }

        public bool CheckUpdateAvailable(IVersionUpdateLogic windowsConfig)
        {
            return false;
        }

        public void Start(WindowsLogicConfiguration windowsConfig)
        {
            // One claims handler, the logic's, is shared by every UI pipe listener, so impersonation
            // follows the newest user connection.
            var handler = _untrustedClaimsHandler;
            // The UI listener factory uses the pipe `evsatix.plap.ui` with `quitOnConnectionLost`
            // set to false. The login context factory receives the UI and client paths needed to
            // launch processes for the user.
            var factory = new UserLoginContextFactory(new PlapPipeServiceListenerFactory("evsatix.plap.ui", false, windowsConfig.ActionCenter, handler, "evsatix.plap.ui"), _uiPath, _clientPath);

            // This single handler is shared by the PLAP service and the Windows service wrapper,
            // so login events and session events act on the same state.
            var userSessionHandler = new UserLoginContextHandler(windowsConfig.ActionCenter, factory, windowsConfig.AppConfiguration.SettingsManager);

            var pipePermissionsAllowedUsersPipe = PipeServerFactory.AdminAccessRule;
            var pipePermissions = new List<PipeAccessRule> { pipePermissionsAllowedUsersPipe };
            // The service pipe's access list holds only the admin rule, the same as in headless
            // mode.
            var pipeServerFactory = new PipeServerFactory("evsatix.plap.service", pipePermissions, "evsatix.plap.service", null);

            var windowsService = new PlapService(windowsConfig.ActionCenter, windowsConfig.ConfiguratorManager, pipeServerFactory, windowsConfig.LogicFactory, userSessionHandler);
            WindowsService.Start(new PlapWindowsService(windowsService, userSessionHandler));
        }
    }
}
