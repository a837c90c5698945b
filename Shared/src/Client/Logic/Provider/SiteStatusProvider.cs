/*
 * Rebuilds the SiteConfig that goes to listeners from the token provider's entitlement tokens, the
 * certificate provider's certificates and the controller API's DNS settings, whenever any of these
 * raise events. Site statuses reported back through the Sites setter are compared with the
 * previous ones to raise connected and disconnected events. Certificate, time and address errors
 * are turned into CertificationForceUpdate flags or token renewal. A CA certificate update sets a
 * waiting flag that leaves the site list empty until the VPN certificate is assigned again.
 * _internalLock serialises config rebuilds, status updates, the disconnected-gateway list and
 * unsubscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    public class SiteStatusProvider : ISiteStatusProvider, IDisposable
    {
        private readonly ICertificateProvider _certificateProvider;

        public bool FipsEnabled => _controllerApi.FipsEnabled;

        public event SiteConfigUpdated OnSiteConfigUpdated;
        public event VpndDisconnectedDelegate OnVpndDisconnected;
        public event VpndConnectedDelegate OnVpndConnected;
        public event FipsEnabledUpdated OnFipsEnabledUpdated;

        private List<DisconnectedGateway> _disconnectedSites = new List<DisconnectedGateway>();


        private readonly object _internalLock = new object();

        private readonly ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly ControllerApi _controllerApi;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly bool _isAlwaysOnClient;

        /// <summary>
        /// Set by a CA certificate update and cleared by a VPN certificate update; while it is true
        /// WaitForPrerequisites is true, so no sites are built and the Sites setter skips error
        /// handling.
        /// </summary>
        private bool _waitingForVpnCertificate;

        public SiteStatusProvider(ControllerUrl controllerUrl, IdentityProvider identityProvider, 
                                  ITokenProvider tokenProvider, ICertificateProvider certificateProvider, 
                                  ControllerApi controllerApi, IUntrustedClaimsHandler untrustedClaimsHandler,
                                  bool isAlwaysOnClient)
        {
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _tokenProvider = tokenProvider;
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _isAlwaysOnClient = isAlwaysOnClient;

            // The providers keep delegates to this object until Dispose removes them, so each
            // constructed instance must be disposed or it keeps rebuilding config.
            _controllerApi.OnDnsSettingsChanged += UpdateSiteConfig;
            _controllerApi.OnFipsEnabledChanged += HandleOnFipsEnabledUpdated;
            _tokenProvider.OnClaimsTokenUpdated += UpdateSiteConfig;
            _tokenProvider.OnEntitlementTokensUpdated += UpdateSiteConfig;
            _certificateProvider.OnVpnCertificateUpdated += HandleOnVpnCertificateUpdated;
            _certificateProvider.OnCaCertificateUpdated += HandleOnCaCertificateUpdated;
        }

        /// <summary>
        /// Only marks the wait and does not rebuild, so the previous config stays published until
        /// the VPN certificate changes.
        /// </summary>
        private void HandleOnCaCertificateUpdated()
        {
            _waitingForVpnCertificate = true;
        }

        /// <summary>
        /// The flag is cleared before the rebuild so that the rebuilt config includes sites again.
        /// </summary>
        private void HandleOnVpnCertificateUpdated()
        {
            _waitingForVpnCertificate = false;
            UpdateSiteConfig();
        }

        public void Dispose()
        {
            lock (_internalLock)
            {
                _controllerApi.OnDnsSettingsChanged -= UpdateSiteConfig;
                _controllerApi.OnFipsEnabledChanged -= HandleOnFipsEnabledUpdated;
                _tokenProvider.OnClaimsTokenUpdated -= UpdateSiteConfig;
                _tokenProvider.OnEntitlementTokensUpdated -= UpdateSiteConfig;
                _certificateProvider.OnVpnCertificateUpdated -= HandleOnVpnCertificateUpdated;
                _certificateProvider.OnCaCertificateUpdated -= HandleOnCaCertificateUpdated;
            }
        }
        private SiteConfig _siteConfig;

        public SiteConfig SiteConfig
        {
            get => _siteConfig;
            // Not locked itself; UpdateSiteConfig assigns it while holding _internalLock, so
            // handlers run under that lock.
            set
            {
                _siteConfig = value;
                NotifyOnSiteConfigUpdated(value);
            }
        }

        private Sites _sites = new Sites();

        public Sites Sites
        {
            get
            {
                lock (_internalLock)
                {
                    return _sites;
                }
            }
            set
            {
                lock (_internalLock)
                {
                    // Note: the code below goes through the differences of status that the _sites variable is holding
                    // and the newly assigned value, and then fire appropriate events.

                    foreach (var currentStatus in _sites.Statuses)
                    {
                        // Only sites present in both the old and the new value are compared; a
                        // site that appears or disappears raises no event.
                        if (!value.Statuses.ContainsKey(currentStatus.Key)) continue;

                        var newStatus = value.Statuses[currentStatus.Key];

                        if (currentStatus.Value.SiteState == newStatus.SiteState) continue;

                        if (currentStatus.Value.SiteState != SiteState.Disconnected && newStatus.SiteState == SiteState.Disconnected)
                        {
                            Log.Info($"VPN failure on site '{currentStatus.Key}'. {newStatus.Error}");
                            OnVpndDisconnected?.Invoke(currentStatus.Key);
                            continue;
                        }

                        if (currentStatus.Value.SiteState == SiteState.Disconnected && newStatus.SiteState != SiteState.Disconnected)
                        {
                            Log.Info($"VPN connected on site '{currentStatus.Key}'. {newStatus.Error}");
                            OnVpndConnected?.Invoke(currentStatus.Key);
                        }
                    }

                    // The new statuses are kept even while prerequisites are pending; only the
                    // checks below are skipped.
                    _sites = value;

                    if (WaitForPrerequisites()) return;

                    var siteCountLikelyTimeOut =
                            _sites.Statuses.Count(status => NeedsVpnCertificateRenewal(status.Value));

                    if (siteCountLikelyTimeOut > 0)
                    {
                        Log.Info($"{siteCountLikelyTimeOut} sites require VPN certificate renewal.");
                        // Integer division sets the threshold: with 5 sites 5/2 = 2, so two
                        // failing sites force renewal; with 3 sites one is enough.
                        if (siteCountLikelyTimeOut >= _sites.Statuses.Count / 2)
                        {
                            Log.Info("VPN certificate is not compatible with at least half of the sites. Will renew the VPN certificate.");
                            Log.Info("Note to administrator: Check time synchronization (NTP) among your appliances.");
                            _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
                        }
                    }

                    // This check runs after the renewal check, so error code 8 on any site
                    // replaces a VpnCert flag set just above with NextCaCert.
                    if (_sites.Statuses.Any(status => status.Value.ErrorCode == 8))
                    {
                        Log.Info("VPN driver rejected the gateway certificate. Will check for the next CA certificate.");
                        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                    }

                    // All is true for an empty status set, so this also logs when no statuses were
                    // reported.
                    if (_sites.Statuses.All(status => status.Value.SiteState == SiteState.Up))
                    {
                        Log.Info("Connected and logged into all sites.");
                    }
                    
                    ParseSiteErrors(_sites.Statuses.Values);
                }
            }
        }

        private void ParseSiteErrors(IEnumerable<SiteStatus> siteStatuses)
        {
            // Distinct makes each error code act once per update, however many sites report it.
            foreach (var errorCode in siteStatuses.Select(status => status.ErrorCode).Distinct())
            {
                ParseSiteError(errorCode);
            }
        }

        private void ParseSiteError(int errorCode)
        {
            Log.Trace($"errorCode '{errorCode}'");
            // Tampering results in error codes 9  and 11.
            switch (errorCode)
            {
                case 9:
                    // Device IP address has changed
                    // Note that it might be that the renewal happens when both the entitlement and the device claims are expired.
                    Log.Info("Device IP address has changed. Will update entitlement tokens.");
                    // The entitlement tokens are marked as expiring and a device-claims update is
                    // scheduled.
                    _tokenProvider.EntitlementTokensValidity = TokenValidity.Expiring;
                    _untrustedClaimsHandler.StartScheduledDeviceClaimUpdate();
                    break;
                case 11:
                    Log.Info("Integrity check failed. Client will reconnect.");
                    break;

            }
        }

        /// <summary>
        /// Only a change to true is forwarded; a change to false is only logged.
        /// </summary>
        private void HandleOnFipsEnabledUpdated(bool fipsEnabled)
        {
            Log.Debug(fipsEnabled.ToString());
            if (fipsEnabled)
            {
                OnFipsEnabledUpdated?.Invoke();
            }
        }

        /// <summary>
        /// The raw error code is cast to VpnDriverError; only expired, bad and revoked certificates
        /// count toward renewal.
        /// </summary>
        private bool NeedsVpnCertificateRenewal(SiteStatus status)
        {
            var error = (VpnDriverError) status.ErrorCode;

            switch (error)
            {
                case VpnDriverError.CertificateExpired:
                    return true;
                case VpnDriverError.BadCertificate:
                    return true;
                case VpnDriverError.CertificateRevoked:
                    return true;

                default:
                    return false;
            }
        }

        public void AddDisconnectedSites(DisconnectedGateway disconnectedGateway)
        {
            lock (_internalLock)
            {
                _disconnectedSites.Add(disconnectedGateway);
            }
        }

        /// <summary>
        /// The list is swapped under the lock, so gateways added afterwards go to the new list and
        /// never into the returned one.
        /// </summary>
        public List<DisconnectedGateway> PopDisconnectedSites()
        {
            lock (_internalLock)
            {
                var copy = _disconnectedSites;
                _disconnectedSites = new List<DisconnectedGateway>();
                
                // Note that the caller has the ownership of the list.
                return copy;
            }
        }

        /// <summary>
        /// A null identity provider leaves only the VPN certificate wait to consider.
        /// </summary>
        public bool WaitForPrerequisites()
        {
            // Return true if any of the following is in progress
            //   - login (though this call)
            //   - VPN certificate update
            //   - CA certificate update

            return ((_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired 
                         && _identityProvider != null  
                         && _identityProvider.RequireUiAction) || _waitingForVpnCertificate);
        }

        private void UpdateSiteConfig(object obj)
        {
            UpdateSiteConfig();
        }

        public void UpdateSiteConfig()
        {
            lock (_internalLock)
            {
                // With no claims token or authorization data, nothing is published and the
                // existing config stays.
                if (_tokenProvider.ClaimsToken == null || _tokenProvider.AuthorizationData == null || _controllerApi == null) return;

                var sites = new List<Site>();

                // While waiting, a config is still published, but with an empty site list.
                if (!WaitForPrerequisites())
                {
                    foreach (var entitlementToken in _tokenProvider.AuthorizationData.Tokens)
                    {
                        var spaConfig = _certificateProvider.GetSpa(entitlementToken).ToSpaConfig();

                        var site = SiteParser.CreateSite(entitlementToken, spaConfig);
                        sites.Add(site);
                    }
                }

                var distinctGatewayHosts = new List<string>();
                if (_controllerUrl != null)
                {
                    var host = _controllerUrl.Url.Host;

                    // A host with a colon and no bracket is taken as a bare IPv6 address; for
                    // example fe80::1 on port 8443 becomes "[fe80::1]:8443".
                    if (host.Contains(":") && !host.Contains("["))
                    {
                        // Adding '[ ]' around Ipv6 address
                        host = "[" + host + "]";
                    }

                    // The port is always appended, including a default port taken from the Uri.
                    host = host + ":" + _controllerUrl.Url.Port;

                    distinctGatewayHosts.Add(host);
                }

                var ringfenceRules = new List<RingfenceContract>();
                // Each rule gives one contract per action; Ports falls back to Types when it is
                // null.
                foreach (var ringfenceRule in _tokenProvider.AuthorizationData.RingfenceRules)
                {
                    foreach (var action in ringfenceRule.Actions)
                    {
                        ringfenceRules.Add(new RingfenceContract
                        {
                            Name = ringfenceRule.Name,
                            Action = action.Action,
                            Direction = action.Direction,
                            Protocol = action.Protocol,
                            Hosts = action.Hosts,
                            Ports = action.Ports ?? action.Types,
                        });
                    }
                }

                // The assignment raises OnSiteConfigUpdated while _internalLock is still held.
                SiteConfig = new SiteConfig( sites)
                {
                    CaCert = _certificateProvider.CaCertificate,
                    ClientCertificateP12 = _certificateProvider.VpnCertificate,
                    DnsServers = _controllerApi.DnsSettings.DnsServers,
                    DnsSearchDomains = _controllerApi.DnsSettings.DnsSearchDomains,
                    BlockLocalDnsRequests = _controllerApi.DnsSettings.BlockLocalDnsRequests,
                    RingfenceRules = ringfenceRules,
                    VerifyFirewall = _tokenProvider.AuthorizationData.TamperProofing,
                    VerifyRoutes = _tokenProvider.AuthorizationData.TamperProofing,
                    Controllers = distinctGatewayHosts,
                    Background = _isAlwaysOnClient,
                    
                };
            }
        }

        private void NotifyOnSiteConfigUpdated(SiteConfig siteConfig)
        {
            Log.Debug(siteConfig?.ToString());
            OnSiteConfigUpdated?.Invoke(siteConfig);
        }



    }
}
