using Shared.Base.Types;

namespace Shared.Client
{
    /// <summary>
    /// The client's timeouts and intervals; a program's settings manager supplies its own values.
    /// </summary>
    public class TimeoutSettings
    {
        /// <summary>Milliseconds between two passes of the business logic.</summary>
        public int LogicTimeout { get; set; } = 100;

        /// <summary>Seconds the logic may stay connecting before it reports the sites as they are.</summary>
        public int ConnectingStatusTimeout { get; set; } = 30;

        /// <summary>Seconds to connect to the controller, the driver and the services.</summary>
        public int ConnectionTimeout { get; set; } = 10;

        /// <summary>Milliseconds a device script may run.</summary>
        public int RunScriptTimeout { get; set; } = 5000;

        /// <summary>Milliseconds between two device claims updates.</summary>
        public int DeviceClaimsUpdateInterval { get; set; } = 300000;

        /// <summary>Milliseconds the gateways get to log out.</summary>
        public int GatewayLogoutTimeout { get; set; } = 5000;

        /// <summary>
        /// A retry timeout that starts at one second and grows to a minute.
        /// </summary>
        public static Timeout CreateBackoffTimeout()
        {
            return new TimeoutIncreasing(1, 60);
        }
    }
}
