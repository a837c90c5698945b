/*
 * Gathers device claims for the SSO client. When running as the service, claims are updated
 * directly. Otherwise the update runs impersonated through the most recently opened UI pipe
 * connection, and device scripts are allowed only in that user mode. Pipe listeners register here,
 * and each newly opened stream becomes the impersonation source and marks the claims token for
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Service.Configurator;
using Windows.Shared.Pipe;
using Windows.Shared.Pipe.Interfaces;
using Stratus.WindowsClient.Plap.RpcService;

namespace Stratus.WindowsClient.Plap.Configuration
{
    public class PlapUntrustedClaimsHandler : UntrustedClaimsHandler
    {
        /// <summary>
        /// This lock guards only the swap of `_streamTransceiver`; the pipe communication field is
        /// not locked.
        /// </summary>
        private readonly object _transceiverLock = new object();
        private readonly ITokenProvider _tokenProvider;
        private readonly ISettingsManager _settingsManager;
        private PipeCommunication? _pipeCommunication;
        private IPipeStreamTransceiver? _streamTransceiver;

        /// <summary>
        /// Reads the script timeout and the claims update interval from the configuration's timeout
        /// settings, then builds the handler.
        /// </summary>
        public static PlapUntrustedClaimsHandler CreateUntrustedClaimsHandler(IActionCenterConsumer actionCenter, AppConfiguration config, ITokenProvider tokenProvider)
        {
            var scriptTimeout = config.SettingsManager.TimeoutSettings.RunScriptTimeout;
            var deviceClaimUpdateInterval = config.SettingsManager.TimeoutSettings.DeviceClaimsUpdateInterval;
            return new PlapUntrustedClaimsHandler(actionCenter, config, scriptTimeout, deviceClaimUpdateInterval, tokenProvider);
        }

        public PlapUntrustedClaimsHandler(IActionCenterConsumer actionCenter, AppConfiguration config, int scriptTimeout,
            int deviceClaimUpdateInterval, ITokenProvider tokenProvider) :
            base(actionCenter, config.SystemInformationProvider, config.DemandClaimProvider, config.DeviceScriptHandler,
                scriptTimeout, deviceClaimUpdateInterval, ClientType.Sso)
        {
            _tokenProvider = tokenProvider;
            _settingsManager = config.SettingsManager;
        }

        protected override void StartDeviceClaimsUpdate(UntrustedClaimsToken oldUntrustedClaimsToken,
            List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums,
            Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
        {
            // In service mode the update runs directly in the service context, with no
            // impersonation.
            if (_settingsManager.IsService)
            {
                Log.Debug($"RunDeviceClaimsUpdate as service");
                UpdateDeviceClaims(oldUntrustedClaimsToken, onDemandClaims, deviceScriptChecksums, downloadFunction);
            }
            else
            {
                Log.Debug("Impersonating user to RunDeviceClaimsUpdate");
                // With no current pipe connection, `Impersonate` only logs, so the update does not
                // run at all in user mode.
                Impersonate((new ImpersonateScope(() =>
                {
                    UpdateDeviceClaims(oldUntrustedClaimsToken, onDemandClaims, deviceScriptChecksums, downloadFunction);
                })));
            }
        }

        protected override bool CanRunDeviceScripts()
        {
            // Scripts run only while not in service mode, that is, only under user impersonation.
            return !_settingsManager.IsService;
        }

        public void AddStreamListener(IPipeStreamTransceiver pipeStreamTransceiver)
        {
            Log.Debug("Got new stream listener");
            lock (_transceiverLock)
            {
                // The previous transceiver is unsubscribed first, so only the newest listener's
                // stream openings update the pipe used for impersonation.
                if (_streamTransceiver != null)
                    _streamTransceiver.OnPipeStreamOpen -= OnPipeStreamOpen;

                _streamTransceiver = pipeStreamTransceiver;
                pipeStreamTransceiver.OnPipeStreamOpen += OnPipeStreamOpen;
            }
        }

        private void OnPipeStreamOpen(PipeCommunication pipeCommunication)
        {
            Log.Debug("ImpersonateStreamOpen");
            // The old connection's disconnect handler is removed, so a later disconnect of an old
            // pipe cannot clear the current one.
            if (_pipeCommunication != null)
                _pipeCommunication.OnDisconnected -= PipeCommunicationOnDisconnected;
            _pipeCommunication = pipeCommunication;
            _pipeCommunication.OnDisconnected += PipeCommunicationOnDisconnected;

            Log.Info("Renew claims token in user context");
            // Marking the token as needing refresh makes the provider renew claims, which now run
            // impersonated as the newly connected user.
            _tokenProvider.ClaimsTokenValidity = TokenValidity.NeedsRefresh;
        }

        private void PipeCommunicationOnDisconnected()
        {
            Log.Debug("Pipe stream disconnected");
            // Clearing the connection makes later user-mode updates skip impersonation until a new
            // stream opens.
            _pipeCommunication = null;
        }

        private void Impersonate(ImpersonateScope scope)
        {
            try
            {
                // The connection is read once into the null check and again for the call, so it
                // can change in between.
                if (_pipeCommunication != null)
                    _pipeCommunication.Impersonate(scope);
                else
                    Log.Debug("No pipe communication exists for impersonation.");
            }
            catch (InvalidOperationException e)
            {
                // A pipe that closed mid-use raises `InvalidOperationException`; it is logged and
                // swallowed, so the claims update is skipped without failing.
                Log.Error("Tried accessing closed pipe '" + e.Message + "'");
            }
        }
    }
}
