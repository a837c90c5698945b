using System;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Timeout = Shared.Base.Types.Timeout;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// Keeps the VPN driver in step with the logged-in user: connects to it (with backoff), hands
    /// it the site configuration whenever that changes or the driver lost it, reports gateways
    /// whose control channel failed, and turns the driver's site status into the sites' state and
    /// the session details (connected, tunnel addresses).
    /// </summary>
    public class VpnDriverLogic : IDisposable
    {
        private readonly IVpnDriver _vpnDriver;
        private readonly Timeout _backoff;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly object _lock = new object();
        private bool _siteConfigChanged = true;
        private bool _fipsChanged = true;
        private VpnDriverError _error = VpnDriverError.None;
        private string _errorMessage;

        public VpnDriverLogic(IVpnDriver vpnDriver, Timeout backoff, ISiteStatusProvider siteStatusProvider, ICertificateProvider certificateProvider)
        {
            _vpnDriver = vpnDriver;
            _backoff = backoff;
            _siteStatusProvider = siteStatusProvider;
            _certificateProvider = certificateProvider;

            _siteStatusProvider.OnSiteConfigUpdated += HandleSiteConfigUpdated;
            _siteStatusProvider.OnFipsEnabledUpdated += HandleFipsEnabledUpdated;
            _vpnDriver.OnSiteStatusChanged += HandleSiteStatusChanged;
            _vpnDriver.OnError += HandleError;
        }

        public LogicStatus Status { get; private set; } = LogicStatus.Working;

        public SessionDetailsContract SessionDetails { get; private set; } = new SessionDetailsContract();

        public event SessionDetailsUpdatedDelegate OnVpnDriverSettingsChanged;

        public void Process(Time currentTime)
        {
            if (!_vpnDriver.Connected)
            {
                Status = LogicStatus.Working;
                if (!_backoff.HasTimedOut(currentTime))
                {
                    return;
                }
                try
                {
                    Log.Info($"Connecting to the VPN driver '{_vpnDriver.DriverName}'.");
                    _vpnDriver.Connect();
                }
                catch (Exception e)
                {
                    Log.Warn($"The VPN driver is not reachable: {e.Message}");
                    return;
                }
                _backoff.Reset();
                lock (_lock)
                {
                    _siteConfigChanged = true;
                    _fipsChanged = true;
                }
            }

            ThrowDriverError();

            bool siteConfigChanged, fipsChanged;
            lock (_lock)
            {
                siteConfigChanged = _siteConfigChanged || _vpnDriver.OutOfSync;
                fipsChanged = _fipsChanged;
                _siteConfigChanged = false;
                _fipsChanged = false;
            }

            if (fipsChanged && _siteStatusProvider.FipsEnabled)
            {
                _vpnDriver.EnableFIPSMode();
            }

            var siteConfig = _siteStatusProvider.SiteConfig;
            if (siteConfigChanged && siteConfig != null)
            {
                Log.Info("Sending the site configuration to the VPN driver.");
                _vpnDriver.SynchronizeSiteConfig(siteConfig);
            }

            var disconnectedGateways = _siteStatusProvider.PopDisconnectedSites();
            if (disconnectedGateways.Count > 0)
            {
                _vpnDriver.GatewayDisconnected(disconnectedGateways);
            }

            Status = LogicStatus.Idle;
        }

        /// <summary>
        /// Certificate errors make the controller logic renew the certificate; the other driver
        /// errors stop the session.
        /// </summary>
        private void ThrowDriverError()
        {
            VpnDriverError error;
            string message;
            lock (_lock)
            {
                error = _error;
                message = _errorMessage;
                _error = VpnDriverError.None;
            }

            switch (error)
            {
                case VpnDriverError.None:
                case VpnDriverError.IpAddressChanged:
                case VpnDriverError.SuspendedResumed:
                    return;
                case VpnDriverError.CertificateExpired:
                case VpnDriverError.CertificateRevoked:
                case VpnDriverError.BadCertificate:
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
                    return;
                case VpnDriverError.BadServerCertificate:
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                    return;
                case VpnDriverError.NoSuchMethod:
                    throw new ApiVersionIncompatibleException($"The VPN driver does not know a request: {message}", null);
                default:
                    throw new VpnDriverMalfunctionException($"{error}: {message}");
            }
        }

        private void HandleSiteConfigUpdated(SiteConfig siteConfig)
        {
            lock (_lock)
            {
                _siteConfigChanged = true;
            }
        }

        private void HandleFipsEnabledUpdated()
        {
            lock (_lock)
            {
                _fipsChanged = true;
            }
        }

        private void HandleError(VpnDriverError code, string message)
        {
            Log.Warn($"The VPN driver reports {code}: {message}");
            lock (_lock)
            {
                _error = code;
                _errorMessage = message;
            }
        }

        /// <summary>
        /// The session is connected while any site's tunnel is up.
        /// </summary>
        private void HandleSiteStatusChanged(Sites.Types.Sites sites, string ip4, string ip6)
        {
            _siteStatusProvider.Sites = sites;
            var sessionDetails = new SessionDetailsContract
            {
                Connected = sites.Statuses.Values.Any(status => status.SiteState != SiteState.Disconnected),
                Ip4 = ip4,
                Ip6 = ip6
            };
            var changed = sessionDetails.Connected != SessionDetails.Connected || sessionDetails.Ip4 != SessionDetails.Ip4 || sessionDetails.Ip6 != SessionDetails.Ip6;
            SessionDetails = sessionDetails;
            if (changed)
            {
                OnVpnDriverSettingsChanged?.Invoke(sessionDetails);
            }
        }

        public void Dispose()
        {
            _siteStatusProvider.OnSiteConfigUpdated -= HandleSiteConfigUpdated;
            _siteStatusProvider.OnFipsEnabledUpdated -= HandleFipsEnabledUpdated;
            _vpnDriver.OnSiteStatusChanged -= HandleSiteStatusChanged;
            _vpnDriver.OnError -= HandleError;
            if (_vpnDriver.Connected)
            {
                _vpnDriver.UnDeploy();
            }
        }
    }
}
