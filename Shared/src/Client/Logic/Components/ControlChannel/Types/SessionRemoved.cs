/*
 * Control-channel action of type SessionRemoved that keeps the raw value it was built from.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class SessionRemoved : IControlChannelAction
    {
        public string Raw { get; }
        public ControlChannelType Type => ControlChannelType.SessionRemoved;

        public SessionRemoved(string raw)
        {
            Raw = raw;
        }

        public override string ToString()
        {
            // Labels the raw value as a token and puts it into the text in full.
            return $"[SessionRemoved: Token '{Raw}']";
        }
    }
}
