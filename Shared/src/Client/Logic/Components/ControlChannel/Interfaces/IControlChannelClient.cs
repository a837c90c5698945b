using System;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// Connection state reported by a control channel client.
    /// </summary>
    public enum Connection
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// The reason tells whether closure was general, an API mismatch or a server error.
    /// </summary>
    public delegate void ControlChannelClosedDelegate(DisconnectReason reason);

    public interface IControlChannelEvents : IControlChannelRemedyEvents
    {
        event ControlChannelClosedDelegate OnControlChannelClosed;
    }

    /// <summary>
    /// Control channel to a gateway: logs in with the three tokens, updates them later and relays
    /// server remedy events.
    /// </summary>
    public interface IControlChannelClient : IControlChannelEvents, IControlChannelRemedyEvents, IDisposable
    {
        // Client can be connected or disconnected.
        Connection Connection { get; }

        // Should return null when client is not connected
        IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);
        
        // Update the tokens on an existing connection.
        IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);
    }
}
