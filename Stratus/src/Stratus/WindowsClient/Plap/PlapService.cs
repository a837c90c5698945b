/*
 * Hosts the service. The constructor builds the headless app and a JSON-RPC listener whose
 * handlers come from PlapJsonRpcServiceFactory. StartService starts both, and Stopping or Dispose
 * tears both down, so nothing runs before StartService.
 */
using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Service;
using Shared.Service.Interfaces;
using Stratus.WindowsClient.Plap.Factory;
using Stratus.WindowsClient.Plap.RpcService.Interfaces;

namespace Stratus.WindowsClient.Plap
{
    internal class PlapService : ISystemService, IDisposable
    {
        private readonly ServiceListener _plapListener;
        private readonly PlapApp _application;

        public PlapService(ActionCenter actionCenter, IConfiguratorManager configuratorManager, IServiceServerCommunicationFactory communicationServerFactory, LogicFactory logicFactory, IPlapSessionConsumer plapSessionConsumer)
        {
            _application = new PlapApp(logicFactory);
            _plapListener = new ServiceListener(communicationServerFactory, new PlapJsonRpcServiceFactory(actionCenter, configuratorManager, plapSessionConsumer));
        }

        /// <summary>
        /// This method is called when the service is about to be stopped
        /// </summary>
        public void Stopping()
        {
            Dispose();
        }

        public void Dispose()
        {
            _plapListener?.Dispose();
            _application?.Dispose();
        }

        /// <summary>
        /// Starts the service listener and runs <seealso cref="_application"/>
        /// </summary>
        public void StartService(bool blocking = false)
        {
            // A handler is added on each StartService call, and it only logs the exception; it
            // does not keep the process alive.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var exception = (Exception)args.ExceptionObject;
                Log.Fatal($"[App: Unhandled exception '{exception}']");
            };

            // The listener starts before the app runs, so RPC requests can arrive while business
            // logic starts; with blocking true this call does not return until Run's wait returns.
            _plapListener.Start();
            _application.Run(blocking);
        }
    }
}
