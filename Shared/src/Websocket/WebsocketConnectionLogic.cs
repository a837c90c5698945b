/*
 * Sends a ping over the given stream each time at least TimeBetweenPings seconds have built up
 * across Update calls. For example, Update(3) followed by Update(3) reaches 6, sends one ping and
 * resets the counter to 0, so the extra second is dropped.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Base.Types;
using Shared.Debug;

namespace Shared.Websocket
{
    public class WebsocketConnectionLogic
    {
        private readonly ICommunication _websocketConnection;
        public const float TimeBetweenPings = 5f;
        public TimePassed TimeSincePing = (TimePassed) 0d;
        private readonly bool _masking;

        public WebsocketConnectionLogic(ICommunication websocketConnection, bool masking)
        {
            _websocketConnection = websocketConnection;
            _masking = masking;
        }

        void SendPing()
        {
            WebsocketConnectionTransmit.SendPingMessage(_websocketConnection, _masking);
        }

        public void Update(TimePassed passed)
        {
            TimeSincePing += passed;
            if (TimeSincePing >= (TimePassed) TimeBetweenPings)
            {
                TimeSincePing = (TimePassed) 0f;
                SendPing();
            }
        }
    }
}
