using System;
using Shared.Communication.JsonRpc;
using Shared.Service.Interfaces;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// The JSON-RPC connection to the VPN driver service. It reports when it connects and when it
    /// is lost, and forwards the driver's pause and resume.
    /// </summary>
    public class VpnDriverCommunication : IDisposable
    {
        private readonly ITextCommunicationFactory _communicationFactory;
        private readonly object _lock = new object();
        private JsonRpcWorker _worker;

        public VpnDriverCommunication(VpnDriverRpcService service, ITextCommunicationFactory communicationFactory)
        {
            Service = service;
            _communicationFactory = communicationFactory;
            Service.OnPause += pause => OnPauseOrResumeReceived?.Invoke(pause);
        }

        public VpnDriverRpcService Service { get; }

        public event Action<bool> OnPauseOrResumeReceived;
        public event Interfaces.OnCommunicationStatusChangedDelegate OnStatusChanged;

        public bool Connected
        {
            get
            {
                lock (_lock)
                {
                    return _worker != null;
                }
            }
        }

        public void Connect()
        {
            lock (_lock)
            {
                if (_worker != null)
                {
                    return;
                }
                var worker = new JsonRpcWorker(Service, _communicationFactory.Create(), "VPN driver");
                worker.OnDisconnected += () =>
                {
                    lock (_lock)
                    {
                        if (_worker == worker)
                        {
                            _worker = null;
                        }
                    }
                    OnStatusChanged?.Invoke(VpnDriverCommunicationStatus.Disconnected);
                };
                _worker = worker;
                worker.Start();
            }
            OnStatusChanged?.Invoke(VpnDriverCommunicationStatus.Connected);
        }

        public T Request<T>(string method, object parameters = null)
        {
            return Worker.RequestWithObject<T>(method, parameters);
        }

        public void Notify(string method, object parameters = null)
        {
            Worker.NotificationWithObject(method, parameters);
        }

        private JsonRpcWorker Worker
        {
            get
            {
                lock (_lock)
                {
                    return _worker ?? throw new System.IO.IOException("The VPN driver is not connected.");
                }
            }
        }

        public void Dispose()
        {
            JsonRpcWorker worker;
            lock (_lock)
            {
                worker = _worker;
            }
            worker?.Dispose();
        }
    }
}
