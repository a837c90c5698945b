namespace Shared.Client.DeviceClaims
{
    using Debug;
    using Extensions;
    using Logic.Components.Controller.Contracts;
    using Logic.Components.Ui.Interfaces;
    using Logic.Provider.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using App.Configuration;
    using Interfaces;
    using Tokens;
    using Utility;
    using App;
    using Spa;

    public class UntrustedClaimsHandler : IUntrustedClaimsHandler, IUntrustedClaimsTokenConsumer
    {
        private readonly IActionCenterConsumer _actionCenter;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IOnDemandClaimProvider _onDemandClaimProvider;
        private readonly IDeviceScriptHandler _deviceScriptHandler;
        private readonly UpdateScheduler _scheduler;
        private readonly int _scriptTimeout;
        private readonly ClientType _clientType;
        private List<OnDemandClaimContract> _onDemandClaims;
        private List<DeviceScriptChecksumContract> _deviceScriptChecksums;

        private readonly object _deviceClaimLock = new object();
        private bool _stacktracePrinted;

        public event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

        public UntrustedClaimsToken UntrustedClaimsToken { get; private set; }

        public UntrustedClaimsHandler(
            IActionCenterConsumer actionCenter,
            AppConfiguration appConfig,
            int scriptTimeout,
            int deviceClaimUpdateInterval, 
            ClientType clientType)
            : this(
                actionCenter,
                appConfig.SystemInformationProvider,
                appConfig.DemandClaimProvider,
                appConfig.DeviceScriptHandler, 
                scriptTimeout,
                deviceClaimUpdateInterval, 
                clientType)
        {
        }

        public UntrustedClaimsHandler(
            IActionCenterConsumer actionCenter,
            ISystemInformationProvider systemInformationProvider,
            IOnDemandClaimProvider demandClaimProvider,
            IDeviceScriptHandler deviceScriptHandler,
            int scriptTimeout,
            int deviceClaimUpdateInterval,
            ClientType clientType)
        {
            UntrustedClaimsToken = new UntrustedClaimsToken();

            _scheduler = new UpdateScheduler(deviceClaimUpdateInterval, true);
            _scheduler.Triggered += StartScheduledDeviceClaimUpdate;

            _actionCenter = actionCenter;
            _systemInformationProvider = systemInformationProvider;
            _onDemandClaimProvider = demandClaimProvider;
            _deviceScriptHandler = deviceScriptHandler;
            _scriptTimeout = scriptTimeout;
            _clientType = clientType;
        }

        public void CleanUp()
        {
            UntrustedClaimsToken = new UntrustedClaimsToken();
            _scheduler.Reset();
        }

        public void AddReasonClaim(string claimSuffix, string value)
        {
            UntrustedClaimsToken.AddReasonClaim(claimSuffix, value);
            NotifyOnUntrustedClaimsTokenUpdated(UntrustedClaimsToken);
        }

        public void RunDeviceClaimsUpdate(
            List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            _onDemandClaims = onDemandClaims;
            _deviceScriptChecksums = deviceScriptChecksums;

            _scheduler.ScheduleNewUpdate();

            StartDeviceClaimsUpdate(UntrustedClaimsToken, onDemandClaims, deviceScriptChecksums, downloadFunction);
        }

        public void StartScheduledDeviceClaimUpdate()
        {
            Log.Debug("Starting a scheduled device claim update");

            StartDeviceClaimsUpdate(
                UntrustedClaimsToken,
                _onDemandClaims,
                _deviceScriptChecksums,
                null);
        }


        protected virtual void StartDeviceClaimsUpdate(
            UntrustedClaimsToken oldUntrustedClaimsToken,
            List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            try
            {
                UpdateDeviceClaims(
                    oldUntrustedClaimsToken,
                    onDemandClaims,
                    deviceScriptChecksums,
                    downloadFunction);
            }
            catch (Exception ex)
            {
                Log.Error($"Device claim updated failed '{ex.Message}'");
                if (!_stacktracePrinted)
                {
                    Log.Error(ex.StackTrace);
                    _stacktracePrinted = true;
                }
            }
        }
        
        protected void UpdateDeviceClaims(
            UntrustedClaimsToken oldUntrustedClaimsToken,
            List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            bool newTokenAreDifferent;
            UntrustedClaimsToken untrustedClaimsToken;

            lock (_deviceClaimLock)
            {
                if (oldUntrustedClaimsToken == null)
                {
                    oldUntrustedClaimsToken = new UntrustedClaimsToken();
                }

                var untrustedClaimsTokenWithDeviceClaims =
                    DeviceClaimCollector.RenewAndMigrateClaims(_systemInformationProvider, oldUntrustedClaimsToken, _clientType);


                untrustedClaimsToken = RetrieveNewUntrustedClaimsToken(
                    untrustedClaimsTokenWithDeviceClaims,
                    onDemandClaims,
                    deviceScriptChecksums,
                    downloadFunction);

                AddSpaKeyAndProfileNameClaim(untrustedClaimsToken);

                UntrustedClaimsToken = untrustedClaimsToken;
                newTokenAreDifferent = !oldUntrustedClaimsToken.Equals(untrustedClaimsToken);
            }

            // if token are different, we have to notify.
            if (newTokenAreDifferent)
            {
                NotifyOnUntrustedClaimsTokenUpdated(untrustedClaimsToken);
            }
        }

        private void AddSpaKeyAndProfileNameClaim(UntrustedClaimsToken token)
        {
            var selectedProfile = _actionCenter.AppSettings?.Setup?.SelectedProfile;
            if (selectedProfile != null)
            {
                var spaKey = selectedProfile.ControllerUrl.Spa != null
                    ? selectedProfile.ControllerUrl.Spa.Name
                    : SpaConfig.BuiltIn().Name;
                token.AddClaim("spaKey", spaKey);

                token.AddClaim("profileName", selectedProfile.Name);
            }
        }

        private UntrustedClaimsToken RetrieveNewUntrustedClaimsToken(
            UntrustedClaimsToken untrustedClaimsToken,
            List<OnDemandClaimContract> onDemandClaims,
            List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            var scriptTasks = new Dictionary<string, Task<string>>();
            if (deviceScriptChecksums != null && deviceScriptChecksums.Count > 0)
            {
                scriptTasks = PrepareDeviceScriptsAsync(deviceScriptChecksums, downloadFunction);
            }

            var tasks = new List<Task>();
            Log.Info("Processing on-demand Claims: " +onDemandClaims.ToArrayString());
            foreach (var onDemandClaim in onDemandClaims ?? new List<OnDemandClaimContract>())
            {
                if (CanRunDeviceScripts() && onDemandClaim.Command == "runScript")
                {
                    var scriptName = onDemandClaim.Parameters["name"];

                    if (!scriptTasks.ContainsKey(scriptName))
                    {
                        Log.Warn("No script found? " + scriptName);
                        continue;
                    }

                    var scriptTasksForClaim = RunDeviceScriptAsync(
                        untrustedClaimsToken,
                        _scriptTimeout,
                        onDemandClaim,
                        scriptTasks,
                        scriptName);
                    tasks.AddRange(scriptTasksForClaim);
                }
                else
                {
                    var claimValue = DeviceClaimCollector.GetOnDemandClaimValue(_onDemandClaimProvider, onDemandClaim);
                    if (claimValue != null)
                    {
                        untrustedClaimsToken.AddClaim(onDemandClaim.ClaimName, claimValue);
                    }
                }
            }

            if (tasks.Count > 0)
            {
                var isTasksCompletedGracefully = Task.WaitAll(tasks.ToArray(), _scriptTimeout);
                if (!isTasksCompletedGracefully)
                {
                    Log.Warn($"Not all on-demand device scripts are complete after {_scriptTimeout} milliseconds.");
                }
            }

            return untrustedClaimsToken;
        }

        protected virtual bool CanRunDeviceScripts()
        {
            return !DeviceClaimCollector.IsService(_clientType);
        }

        private IEnumerable<Task> RunDeviceScriptAsync(UntrustedClaimsToken untrustedClaimsToken, int runScriptTimeout,
            OnDemandClaimContract onDemandClaim, Dictionary<string, Task<string>> scriptTasks, string scriptName)
        {
            var tasks = new List<Task>();

            onDemandClaim.Parameters.TryGetValue("args", out var scriptArguments);

            var runTask = _deviceScriptHandler.RunDeviceScript(
                scriptTasks[scriptName],
                scriptArguments,
                runScriptTimeout);

            var continuationTask = runTask.ContinueWith(task =>
            {
                try
                {
                    var scriptOutput = runTask.Result;
                    if (!string.IsNullOrEmpty(scriptOutput))
                    {
                        untrustedClaimsToken.AddClaim(onDemandClaim.ClaimName, scriptOutput);
                    }
                }
                catch (AggregateException ex)
                {
                    Log.Warn("Run script '" + scriptName + "' has failed. Reason: " + ex.InnerException?.Message);
                }
            });

            tasks.Add(runTask);
            tasks.Add(continuationTask);

            return tasks;
        }

        private Task CreateDownloadScriptsTask(Dictionary<string,string> scriptsToDownload, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction) 
            => _deviceScriptHandler.SaveScripts(Task.Run(() => downloadFunction.Invoke(scriptsToDownload.Keys)));

        private Dictionary<string, Task<string>> PrepareDeviceScriptsAsync(
            List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            Task downloadScriptsTask = null;

            var scriptsToDownload = _deviceScriptHandler.CheckScripts(deviceScriptChecksums, out var scriptsAlreadyExists);

            if (downloadFunction != null && scriptsToDownload.Count > 0)
            {
                Log.Info("Downloading device scripts: " + scriptsToDownload.Keys.ToArrayString());
                downloadScriptsTask = CreateDownloadScriptsTask(scriptsToDownload, downloadFunction);
            }

            var result = new Dictionary<string, Task<string>>();

            foreach (var deviceScript in deviceScriptChecksums)
            {
                if (scriptsToDownload.ContainsKey(deviceScript.Name) && downloadScriptsTask != null)
                {
                    result.Add(deviceScript.Name, downloadScriptsTask.ContinueWith(
                        (task) => scriptsToDownload[deviceScript.Name],
                        TaskContinuationOptions.OnlyOnRanToCompletion));
                }
                else if (scriptsAlreadyExists != null && scriptsAlreadyExists.ContainsKey(deviceScript.Name))
                {
                    result.Add(deviceScript.Name, Task.FromResult(scriptsAlreadyExists[deviceScript.Name]));
                }
            }

            return result;
        }

        private void NotifyOnUntrustedClaimsTokenUpdated(UntrustedClaimsToken untrustedClaimsToken)
        {
            OnUntrustedClaimsTokenUpdated?.Invoke(untrustedClaimsToken);
        }
    }
}
