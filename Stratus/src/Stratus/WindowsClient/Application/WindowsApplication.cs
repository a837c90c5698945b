using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Service;
using Shared.Debug;
using Shared.Debug.Interfaces;
using Shared.FIDO2;
using Shared.Service.Interfaces;
using Shared.Utility;
using Stratus.WindowsClient.Application.Interfaces;
using Stratus.WindowsClient.Options;
using Stratus.WindowsClient.Script;
using Stratus.WindowsClient.SettingsManagement;
using Stratus.WindowsClient.SystemInformation;
using Stratus.WindowsClient.SystemInformation.DeviceId;
using Stratus.WindowsClient.Updater;
using Windows.Shared.Logs;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;

namespace Stratus.WindowsClient.Application
{
    /// <summary>
    /// Runs the full desktop client, which talks to the VPN driver service over a pipe and can
    /// auto-update when the updater is enabled in the registry.
    /// </summary>
    public class WindowsApplication: IWindowsApplication
    {
        private readonly ClientOptions _clientOptions;
        private SettingsManager _settingsManager;

        public WindowsApplication() : this(new ClientOptions())
        {
        }

        public WindowsApplication(ClientOptions clientOptions)
        {
            _clientOptions = clientOptions;
        }

        public void SetupLog(LogLevel parsedLogLevel)
        {
            // Must run before PreMigration and CreateConfiguration, because both use
            // _settingsManager.
            _settingsManager = new SettingsManager();

            // Keeps the lower of the stored and parsed levels, for example stored 2 and parsed 4
            // gives 2.
            Log.Level = (int) _settingsManager.LogLevel < (int) parsedLogLevel ? _settingsManager.LogLevel : parsedLogLevel;

            // A level found in the registry replaces the value chosen above, even when it is less
            // verbose.
            if (LogUtil.ReadLogLevelRegistry(out var logLevel))
                Log.Level = logLevel;

            var fileLogger = _clientOptions.NoLogToFile ? null : new FileLog(Windows.Shared.Resources.ProgramPaths.GetLogsPath(Windows.Shared.Resources.ApplicationConstants.Id), "log");
            var consoleLogger = _clientOptions.LogToConsole ? new ConsoleLog() : null;
            Log.Logger = new CompositeLogger(fileLogger, consoleLogger);
        }

        public bool UpgradeRequired()
        {
            return Torlavio.Stratus.WindowsClient.Properties.Application.Default.UpgradeRequired;
        }

        /// <summary>
        /// The order matters: cleanup reads _settingsManager, and Reload picks up the settings
        /// files that Migrate.PreMigration may have changed.
        /// </summary>
        public void PreMigration()
        {
            Log.Debug("Removing install downloaded files");
            RunCleanUpAutoUpdate();
            Migrate.PreMigration(MigrateType.Application);
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Reload();
            Log.Debug("Pre-migration finished");
        }

        private void RunCleanUpAutoUpdate()
        {
            // Runs in the background and is never awaited, so migration goes on while files are
            // still being deleted, and a failure only logs a warning.
            Task.Factory.StartNew(() => 
            {
                string path = _settingsManager.InstallerDownloadTemporaryPath;
                try
                {
                    Filesystem.RemoveFilesInFolder(path);
                }
                catch (Exception)
                {
                    Log.Warn($"Failed to clean download folder '{path}'.");
                }
            });
        }

        /// <summary>
        /// Reload comes before Upgrade so that the settings changed on disk are the ones upgraded;
        /// clearing the pending-update flag stops an update that has already been applied from
        /// being started again.
        /// </summary>
        public void PostMigration()
        {
            Log.Debug("Start post-migration");
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Reload();
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Upgrade();
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.UpgradeRequired = false;
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.HasPendingVersionUpdate = false;
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Save();
            Log.Debug("Finished post-migration");
        }

        public WindowsLogicConfiguration CreateConfiguration()
        {
            Log.Debug("Create configuration");

            var secureStorage = new SecureStorage(new Shared.Cryptography.CertificateManager(Windows.Shared.Resources.ApplicationConstants.Id), new Keychain("EvsaTixSDP:"));
            var actionCenter = new ActionCenter(new Shared.Client.Logic.Components.Ui.Interfaces.AlwaysAcceptShortcutHandler(), ClientType.Full);
            // The full client reads the registry first and falls back to WMIC, the reverse of the
            // proxy.
            var deviceIdRetriever = new RegistryFirstWmicBackup();

            deviceIdRetriever.RetrieveDeviceId().MatchNone(
                () =>
                {
                    Log.Error("Device ID not found. Please re-install.");
                    throw new ApplicationException("DeviceId doesn't exist!");
                });

            IVersionUpdateLogic versionUpdateLogic;

            // Auto-update is turned on only when the registry value is exactly 1; any other value
            // falls back to the null logic.
            if (RegistryManager.ReadRegValueInt(RegistryQueries.RegistryUpdaterIsEnabled, RegistryView.Default) == 1)
            {
                Log.Info("Client running with update service");
                versionUpdateLogic = new WindowsVersionUpdateLogic(_settingsManager, actionCenter, Windows.Shared.Resources.ProgramPaths.TempEvsaTixPath);
            }
            else
            {
                Log.Info("Client running without update service");
                versionUpdateLogic = new NullVersionUpdateLogic();
            }

            var scriptExtensionHandlerList = new System.Collections.Generic.List<ScriptExtensionHandler>
            {
                new PowerShellScriptExtension(),
                new VbScriptExtension()
            };

            // Connects to the driver service pipe, using the connection timeout from the settings.
            var pipeClientCommunicationFactory = new PipeClientFactory(ServiceConstants.VpnPipeName, _settingsManager.TimeoutSettings.ConnectionTimeout);
            var appConfig = new AppConfiguration(_settingsManager, secureStorage)
            {
                SystemInformationProvider = new SystemInformationProvider(deviceIdRetriever),
                DemandClaimProvider = new OnDemandClaimProvider(),
                DeviceScriptHandler = new DeviceScriptHandler(_settingsManager, scriptExtensionHandlerList),
                PlatformTools = new UserPlatformTools(),
                FIDO2Communication = new FIDO2OverUSBCommunication()
            };

            var logicFactory = new LogicFactory(appConfig, pipeClientCommunicationFactory, actionCenter, versionUpdateLogic, ClientType.Full);
            
            return new WindowsLogicConfiguration
            {
                VersionUpdateLogic = versionUpdateLogic,
                ActionCenter = actionCenter,
                AppConfiguration = appConfig,
                LogicFactory = logicFactory,
                SecureStorage = secureStorage,
            };
        }

        public bool CheckUpdateAvailable(IVersionUpdateLogic versionLogic)
        {
            if (!versionLogic.HasPendingVersionUpdate())
                return false;

            return versionLogic.StartUpdating();
        }

        public void Start(WindowsLogicConfiguration windowsConfig)
        {
            using (new Mutex(true, ApplicationConstants.Id, out var isUnique))
            {
                if (!isUnique)
                {
                    Log.Info("Another instance is already running. Quitting.");
                    throw new ApplicationException();
                }

                Log.Debug($"ApplicationVersion: {windowsConfig.AppConfiguration.SystemInformationProvider.GetClientVersion()}");
                
                if (Log.IsDebugEnabled)
                {
                    try
                    {
                        var userLevel = ConfigurationUserLevel.PerUserRoamingAndLocal;
                        var configFile = ConfigurationManager.OpenExeConfiguration(userLevel).FilePath;
                        Log.Debug($"ConfigurationFile '{configFile}'");
                    }
                    catch (ConfigurationException)
                    {
                    }
                }

                RunLogic(_clientOptions.UiPipeArgs, windowsConfig, _clientOptions.Websocket);
            }
        }

        private static void RunLogic(string pipeArgs, WindowsLogicConfiguration config, bool useWebsocket)
        {
            string pipeName = GetUiPipeName(pipeArgs);

            IServiceListenerFactory listenerFactory;

            if (!useWebsocket)
            {
                listenerFactory = new PipeServiceListenerFactory(pipeName, true, config.ActionCenter, "pipeServiceListener", false);
            }
            else
            {
                // The websocket listener uses fixed port 29000 and ignores the pipe name computed
                // above.
                const ushort pipeNameToHttpPort = 29000;
                listenerFactory = new LocalServiceListenerFactory(pipeNameToHttpPort, true, config.ActionCenter);
            }

            using (var app = new App(config.LogicFactory, listenerFactory))
            {
                app.RunUntilExit();
            }
        }

        private static string GetUiPipeName(string pipeArgs)
        {
            if (string.IsNullOrEmpty(pipeArgs))
                return string.Format(ServiceConstants.UiPipeServiceNameFormat, "global");
            return string.Format(ServiceConstants.UiPipeServiceNameFormat, pipeArgs);
        }
    }
}
