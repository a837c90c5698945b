using Shared.Base.Types;
using System;
using LogicInterface = Shared.Client.Logic.Components.Interfaces.ILogic;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    /// <summary>
    /// Per-gateway session logic, driven by the periodic ticks of ILogic.
    /// </summary>
    public interface IGatewayLogic : LogicInterface, IDisposable
    {
        string GatewayName { get; }

        /// <summary>
        /// Adds a buffer to the increasing timeout
        /// </summary>
        void AddTimeoutBuffer(int timeout);

        /// <summary>
        /// Sets how the reconnect backoff timeout grows between attempts.
        /// </summary>
        void ChangeTimeoutBehavior(Timeout.Behavior behavior);

        /// <summary>
        /// Causes gateway to switch to login state without doing a complete system-wide communication reset (workflow etc). Meant to be more streamlined approach to reconnecting
        /// </summary>
        void ForceReconnect();
    }
}
