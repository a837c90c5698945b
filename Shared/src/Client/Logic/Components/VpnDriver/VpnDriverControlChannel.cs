using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// A site's gateway control channel, carried by the VPN driver: each message is one JSON text.
    /// The channel ends when the driver reports an error for the site or the driver is lost.
    /// </summary>
    public class VpnDriverControlChannel : ITextMessageCommunication
    {
        private readonly IVpnDriverControlChannelCommunication _transmitter;
        private readonly string _siteId;
        private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();

        public VpnDriverControlChannel(IVpnDriverControlChannelCommunication transmitter, string siteId)
        {
            _transmitter = transmitter;
            _siteId = siteId;
            _transmitter.OnControlChannelMessageReceived += HandleMessage;
            _transmitter.OnControlChannelErrorReceived += HandleError;
            _transmitter.OnConnectionChanged += HandleConnectionChanged;
        }

        public void SendMessage(string message)
        {
            if (_closed.IsCancellationRequested)
            {
                throw new IOException($"The control channel of site '{_siteId}' is closed.");
            }
            _transmitter.SendControlChannelMessage(new VpnDriverControlChannelMessageContract
            {
                SiteId = _siteId,
                Message = JsonConvert.DeserializeObject(message)
            });
        }

        public string ReadMessage()
        {
            try
            {
                return _received.Take(_closed.Token);
            }
            catch (System.OperationCanceledException)
            {
                throw new IOException($"The control channel of site '{_siteId}' is closed.");
            }
        }

        private void HandleMessage(string siteId, object message)
        {
            if (siteId == _siteId)
            {
                _received.Add(message as string ?? Serializer.ToJson(message));
            }
        }

        private void HandleError(string siteId)
        {
            if (siteId == _siteId)
            {
                _closed.Cancel();
            }
        }

        private void HandleConnectionChanged(bool connected)
        {
            if (!connected)
            {
                _closed.Cancel();
            }
        }

        public void Dispose()
        {
            _transmitter.OnControlChannelMessageReceived -= HandleMessage;
            _transmitter.OnControlChannelErrorReceived -= HandleError;
            _transmitter.OnConnectionChanged -= HandleConnectionChanged;
            _closed.Cancel();
        }
    }
}
