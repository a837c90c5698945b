/*
 * Turns a site name and gateway name into a GatewayLogic by looking both up in the token
 * provider's current authorization data. When the gateway is found, it builds a new
 * ControlChannelFactory bound to the site's API version and the gateway's control channel URL. It
 * passes the injected providers through to that factory and to the GatewayLogic. Each call builds
 * new objects, and nothing is cached between calls.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Gateway.Factory
{
    /// <summary>
    /// Builds GatewayLogic only for gateways listed in the current entitlement data for the site.
    /// </summary>
    public class GatewayLogicFactory : IGatewayLogicFactory
    {
        private readonly ITextMessageCommunicationFactory _vpnCommunicationFactory;

        private readonly TimeoutSettings _timeoutSettings;

        private readonly ITokenProvider _tokenProvider;

        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;

        private readonly ISiteStatusProvider _siteStatusProvider;

        private readonly IRemedyConsumer _remedyConsumer;
        
        private readonly ICertificateProvider _certificateProvider;

        public GatewayLogicFactory(
            ITextMessageCommunicationFactory vpnCommunicationFactory,
            TimeoutSettings timeoutSettings,
            ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedTokenConsumer,
            ICertificateProvider certificateProvider,
            ISiteStatusProvider siteStatusProvider,
            IRemedyConsumer remedyConsumer)
        {
            _vpnCommunicationFactory = vpnCommunicationFactory;
            _timeoutSettings = timeoutSettings;

            _tokenProvider = tokenProvider;
            _untrustedTokenConsumer = untrustedTokenConsumer;
            _siteStatusProvider = siteStatusProvider;
            _remedyConsumer = remedyConsumer;
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// The lookup runs on every call, so changes in authorization data affect only GatewayLogic
        /// instances created afterwards.
        /// </summary>
        public IGatewayLogic CreateGatewayLogic(string siteName, string gatewayName, ClientAppSource clientAppSource)
        {
            // With no authorization data or no matching site or gateway this returns null, so
            // callers must handle null.
            var entitlementToken = _tokenProvider.AuthorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteName);
            // A missing site leaves entitlementToken null, and the ?. carries that null through,
            // so the single check below covers both lookups.
            var gatewayInfo = entitlementToken?.SiteInfo.Gateways.Find(gateway => gateway.Name == gatewayName);
            if (gatewayInfo == null)
            {
                return null;
            }

            // Built per call, so each GatewayLogic owns its factory and clears it through CleanUp
            // when disposing its channel.
            var controlChannelClientFactory = new ControlChannelFactory(entitlementToken.SiteInfo.ApiVersion, siteName, gatewayName, _vpnCommunicationFactory, _remedyConsumer, _siteStatusProvider, _tokenProvider, gatewayInfo.ControlChannelUrl);
            // Each gateway gets its own backoff timeout so one gateway's failures never slow the
            // others.
            var increasingTimeout = TimeoutSettings.CreateBackoffTimeout();
            // The GatewayLogic subscribes to token events in its constructor, so the caller owns
            // it and must Dispose it to unhook them.
            return new GatewayLogic(siteName, gatewayName, controlChannelClientFactory, _tokenProvider, _untrustedTokenConsumer, clientAppSource, increasingTimeout);
        }
    }
}
