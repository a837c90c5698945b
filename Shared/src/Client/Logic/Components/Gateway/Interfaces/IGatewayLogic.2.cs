using Shared.Base.Types;
using System;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    /// <summary>
    /// Drives one gateway connection through repeated Process calls and reports Working or Idle.
    /// </summary>
    public interface IGatewayLogic : IDisposable
    {
        /// <summary>
        /// Working/Idle status of this processor
        /// </summary>
        LogicStatus Status { get; }

        /// <summary>
        /// Gateway name
        /// </summary>
        string GatewayName { get; }

        /// <summary>
        /// Process this processor
        /// </summary>
        void Process(Time currentTime);

        /// <summary>
        /// Adds time in seconds to the timeout duration.
        /// </summary>
        void AddTimeoutBuffer(int timeout);

        /// <summary>
        /// Change the way the timer behaves.
        /// </summary>
        void ChangeTimeoutBehavior(Timeout.Behavior behavior);

        /// <summary>
        /// Force the gateway to start a reconnect.
        /// </summary>
        void ForceReconnect();
    }
}
