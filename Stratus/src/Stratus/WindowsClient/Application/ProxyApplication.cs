using System;
using System.Threading;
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
using Shared.Proxy;
using Stratus.WindowsClient.Application.Interfaces;
using Stratus.WindowsClient.Options;
using Stratus.WindowsClient.Proxy;
using Stratus.WindowsClient.Script;
using Stratus.WindowsClient.SettingsManagement;
using Stratus.WindowsClient.SystemInformation;
using Stratus.WindowsClient.SystemInformation.DeviceId;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;

namespace Stratus.WindowsClient.Application
{
    /// <summary>
    /// Runs the client as a local proxy: no auto-update, a proxy VPN driver instead of the service
    /// pipe, and the UI served only over a named pipe.
    /// </summary>
    public class ProxyApplication : IWindowsApplication
    {
        private readonly ProxyOptions _proxyOptions;
        private SettingsManager _settingsManager;

        public ProxyApplication() : this(new ProxyOptions())
        {
        }

        public ProxyApplication(ProxyOptions proxyOptions)
        {
            _proxyOptions = proxyOptions;
        }

        /// <summary>
        /// Returns true only when an update is pending and StartUpdating reports that it began;
        /// with NullVersionUpdateLogic this depends on that class alone.
        /// </summary>
        public bool CheckUpdateAvailable(IVersionUpdateLogic updateLogic)
        {
            if (!updateLogic.HasPendingVersionUpdate())
                return false;

            return updateLogic.StartUpdating();
        }

        public WindowsLogicConfiguration CreateConfiguration()
        {
            // The certificate store name is written inline here, while WindowsApplication passes
            // ApplicationConstants.Id; both resolve to the same string today.
            var secureStorage = new SecureStorage(new Shared.Cryptography.CertificateManager("EvsaTix"), new Keychain("EvsaTixSDP:"));
            var actionCenter = new ActionCenter(new Shared.Client.Logic.Components.Ui.Interfaces.AlwaysAcceptShortcutHandler(), ClientType.Lite);
            // The proxy asks WMIC first and the registry second, the reverse order of the full
            // client.
            var deviceIdRetriever = new WmicFirstRegistryBackup();

            // A missing device ID stops configuration by throwing, so no logic factory is ever
            // built without one.
            deviceIdRetriever.RetrieveDeviceId().MatchNone(
                () => {
                    Log.Error("Device ID not found. Please re-install.");
                    throw new ApplicationException("DeviceId doesn't exist!");
                });

            // The proxy never auto-updates, so CheckUpdateAvailable gets a logic object that
            // reports no pending update unless that class does otherwise.
            IVersionUpdateLogic versionUpdateLogic = new NullVersionUpdateLogic();

            var scriptExtensionHandlerList = new System.Collections.Generic.List<Shared.Client.DeviceClaims.Implementations.ScriptExtensionHandler>
            {
                new PowerShellScriptExtension(),
                new VbScriptExtension()
            };

            var proxyConfig = new ProxyVpnDevice(new WindowsProxyAutoConfig());
            var appConfig = new AppConfiguration(_settingsManager, secureStorage)
            {
                SystemInformationProvider = new SystemInformationProvider(deviceIdRetriever),
                DemandClaimProvider = new OnDemandClaimProvider(),
                DeviceScriptHandler = new DeviceScriptHandler(_settingsManager, scriptExtensionHandlerList),
                PlatformTools = new UserPlatformTools(),
                FIDO2Communication = new FIDO2OverUSBCommunication()
            };
            // The proxy VPN driver takes the place of the pipe client that the full client uses to
            // reach the driver service.
            var logicFactory = LogicFactory.Proxy(appConfig, new Shared.Proxy.ProxyVpnDriver(proxyConfig), actionCenter, versionUpdateLogic);

            return new WindowsLogicConfiguration
            {
                VersionUpdateLogic = versionUpdateLogic,
                ActionCenter = actionCenter,
                AppConfiguration =appConfig,
                LogicFactory = logicFactory,
                SecureStorage = secureStorage,
            };
        }



        /// <summary>
        /// Reads the per-user settings flag that tells the caller to run PreMigration and
        /// PostMigration before continuing.
        /// </summary>
        public bool UpgradeRequired()
        {
            return Torlavio.Stratus.WindowsClient.Properties.Application.Default.UpgradeRequired;
        }

        public void PreMigration()
        {
        }

        /// <summary>
        /// Upgrade copies the previous version's user settings; clearing the flag and saving
        /// afterwards stops the copy from running again on the next start.
        /// </summary>
        public void PostMigration()
        {
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Upgrade();
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.UpgradeRequired = false;
            Torlavio.Stratus.WindowsClient.Properties.Application.Default.Save();
        }

        /// <summary>
        /// Must run before CreateConfiguration, because it creates the SettingsManager that the
        /// configuration passes on; calling them the other way round hands null to
        /// AppConfiguration.
        /// </summary>
        public void SetupLog(LogLevel parsedLogLevel)
        {
            _settingsManager = new SettingsManager();

            // Keeps the lower of the stored and command-line levels, for example stored 1 and
            // parsed 3 gives 1, so either source can make logging more verbose.
            Log.Level = (int)_settingsManager.LogLevel < (int)parsedLogLevel ? _settingsManager.LogLevel : parsedLogLevel;

            FileLog fileLogger = null;
            ConsoleLog consoleLogger = null;

            // The proxy log file uses the "lite" name so it sits apart from the full client's
            // "log" file in the same folder.
            if (!_proxyOptions.NoLogToFile)
                fileLogger = new FileLog(Windows.Shared.Resources.ProgramPaths.GetLogsPath(Windows.Shared.Resources.ApplicationConstants.Id), "lite");
            if (_proxyOptions.LogToConsole)
                consoleLogger = new ConsoleLog();

            // Either logger may be null when its option is off.
            Log.Logger = new CompositeLogger(fileLogger, consoleLogger);
        }

        public void Start(WindowsLogicConfiguration windowsConfig)
        {
            // A named mutex owned for the whole run keeps a second instance from starting, and it
            // is released when the using block ends.
            using (new System.Threading.Mutex(true, Windows.Shared.Resources.ApplicationConstants.Id, out bool isUnique))
            {
                if (!isUnique)
                {
                    Log.Info("Another instance is already running. Quitting.");
                    // The exception carries no message, so the caller sees only the Info line
                    // above.
                    throw new ApplicationException();
                }

                Log.Debug($"ApplicationVersion: {windowsConfig.AppConfiguration.SystemInformationProvider.GetClientVersion()}");

                if (Log.IsDebugEnabled)
                {
                    try
                    {
                        // Logs the path of the per-user settings file when debugging; a
                        // ConfigurationException here is ignored so it never blocks startup.
                        var configFile = System.Configuration.ConfigurationManager
                            .OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal)
                            .FilePath;
                        Log.Debug($"ConfigurationFile '{configFile}'");
                    }
                    catch (System.Configuration.ConfigurationException)
                    {
                    }
                }

                RunLogic(_proxyOptions.UiPipeArgs, windowsConfig);
            }
        }

        private static void RunLogic(string pipeArgs, WindowsLogicConfiguration config)
        {
            var pipeServiceListenerFactory = new PipeServiceListenerFactory(
                    GetUiPipeName(pipeArgs),
                    true,
                    config.ActionCenter,
                    "pipeServiceListener",
                    false);

            using (var app = new App(config.LogicFactory, pipeServiceListenerFactory))
            {
                // Blocks until the app exits, and the pipe listener is disposed along with the
                // app.
                app.RunUntilExit();
            }
        }

        /// <summary>
        /// With no pipe argument the name becomes "evsatix.ui.global"; with "abc" it becomes
        /// "evsatix.ui.abc".
        /// </summary>
        private static string GetUiPipeName(string pipeArgs)
        {
            if (string.IsNullOrEmpty(pipeArgs))
                return string.Format(ServiceConstants.UiPipeServiceNameFormat, "global");
            return string.Format(ServiceConstants.UiPipeServiceNameFormat, pipeArgs);
        }
    }
}
