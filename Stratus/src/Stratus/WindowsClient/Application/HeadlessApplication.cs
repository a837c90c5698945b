/*
 * Builds and starts the Windows headless service. `SetupLog` runs first to set the log level and a
 * file logger. `CreateConfiguration` then wires storage, settings, the action center, the driver
 * pipe client and a `LogicFactory` into one `WindowsLogicConfiguration`. A registry flag switches
 * the platform tools and update logic to their always-on variants. `Start` takes that
 * configuration, wraps it in a `ServiceApp` behind an admin-only named pipe, and hands it to
 * `WindowsService`.
 */
using System.Collections.Generic;
using System.IO.Pipes;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Cryptography;
using Shared.Debug;
using Microsoft.Win32;
using Shared.Client.Logic.Provider;
using Shared.Debug.Interfaces;
using Windows.Shared.Logs;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;
using Windows.Shared.Service;
using Windows.Shared.SettingsManagement;
using Stratus.WindowsClient.Application.Interfaces;
using Stratus.WindowsClient.Script;
using Stratus.WindowsClient.SettingsManagement;
using Stratus.WindowsClient.SystemInformation;
using Stratus.WindowsClient.SystemInformation.DeviceId;
using Stratus.WindowsClient.Updater;

namespace Stratus.WindowsClient.Application
{
    public class HeadlessApplication : IWindowsApplication
    {
        public void SetupLog(LogLevel parsedLogLevel)
        {
            Log.Level = parsedLogLevel;
            // The registry level overrides the parsed argument only when it can be read; for
            // example, a parsed Info with a readable registry Debug ends as Debug.
            if (LogUtil.ReadLogLevelRegistry(out var logLevel))
                Log.Level = logLevel;

            // The logger is assigned after the level is settled, so `FileLog` is created with the
            // final level already in place.
            Log.Logger = new FileLog(ProgramPaths.GetProgramDataPath("EvsaTix"), "service");
        }

        public bool UpgradeRequired()
        {
            // This always reports that an upgrade is required.
            return true;
        }

        public void PreMigration()
        {
            Migrate.PreMigration(MigrateType.System);
        }

        /// <summary>
        /// Nothing runs after migration in headless mode.
        /// </summary>
        public void PostMigration()
        {
        }

        public WindowsLogicConfiguration CreateConfiguration()
        {
            var scriptHandlers = new List<ScriptExtensionHandler>
            {
                new PowerShellScriptExtension(),
                new VbScriptExtension()
            };

            // The same keychain instance goes to both secure storage and the settings manager, so
            // both read and write under one key prefix.
            var keychain = new Keychain("EvsaTixService:");
            var secureStorage = new SecureStorage(new CertificateManager("EvsaTix"), keychain);
            var serviceSettingsManager = new ServiceSettingsManager(secureStorage, keychain);
            var actionCenter = new ActionCenter(new DummyShortcutHandler(), ClientType.Headless);

            // The connection timeout comes from the settings manager just built, so settings must
            // be constructed before the pipe client factory.
            var serverFactory = new PipeClientFactory("evsatixdriver", serviceSettingsManager.TimeoutSettings.ConnectionTimeout);

            var config = new AppConfiguration(serviceSettingsManager, secureStorage)
            {
                SystemInformationProvider = new SystemInformationProvider(new RegistryFirstWmicBackup()),
                DemandClaimProvider = new OnDemandClaimProvider(),
                DeviceScriptHandler = new DeviceScriptHandler(serviceSettingsManager, scriptHandlers)
            };

            WindowsServiceVersionUpdateLogic versionUpdateLogic = new WindowsHeadlessVersionUpdateLogic();
            // Any nonzero registry integer selects always-on mode; for example, 1 swaps in
            // `AlwaysOnHeadlessPlatformTools` and the always-on update logic, while 0 keeps the
            // headless defaults.
            var isAlwaysOn = RegistryManager.ReadRegValueInt(RegistryQueries.RegistryApplicationAlwaysOn, RegistryView.Default) != 0;
            if (isAlwaysOn)
            {
                Log.Info("Running in Always-On mode.");
                config.PlatformTools = new AlwaysOnHeadlessPlatformTools();
                versionUpdateLogic = new WindowsAlwaysOnVersionUpdateLogic();
            }

            // `isAlwaysOn` is passed alongside the already-chosen update logic, so the factory
            // receives the mode flag and the matching logic object together.
            var logicFactory = new LogicFactory(config, serverFactory, actionCenter, versionUpdateLogic, ClientType.Headless,
                isAlwaysOn);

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
            // This always returns false and ignores its argument, so headless mode never reports
            // an update from here.
            return false;
        }

        public void Start(WindowsLogicConfiguration windowsConfig)
        {
            // The pipe's access list holds only the admin rule.
            var pipePermissionsAllowedUsersPipe = PipeServerFactory.AdminAccessRule;
            var pipePermissions = new List<PipeAccessRule> { pipePermissionsAllowedUsersPipe };
            var pipeServerFactory = new PipeServerFactory("evsatix.headless.service", pipePermissions, "evsatix.headless.service", null);

            var headlessService = new ServiceApp(windowsConfig.ActionCenter, pipeServerFactory,
                windowsConfig.ConfiguratorManager, windowsConfig.AppConfiguration.PlatformTools,
                windowsConfig.LogicFactory);
            // This is the last step; everything it uses comes from the configuration returned by
            // `CreateConfiguration`.
            WindowsService.Start(headlessService);
        }
    }
}
