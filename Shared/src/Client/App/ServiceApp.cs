/*
 * Runs the business logic as a system service and accepts headless connections through a service
 * listener. The listener's connection factory pairs a configuration parser, built from the action
 * center's setup, with a ServiceUiHandler. StartService starts the listener before the logic
 * thread and can block until that thread ends. Stopping disposes the UI handler, asks the logic to
 * shut down and waits for its thread. Dispose closes the listener before the base class disposes
 * the logic.
 */
using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Service;
using Shared.Service.Configurator;
using Shared.Service.Headless;
using Shared.Service.Interfaces;

namespace Shared.Client.App
{
    public class ServiceApp : ApplicationContext, ISystemService, IDisposable
    {
        private readonly ServiceListener _serviceListener;
        private readonly ServiceUiHandler _serviceUiHandler;

        /// <summary>
        /// The base class receives waitForReady set to false, while App passes true.
        /// </summary>
        public ServiceApp(
            ActionCenter actionCenter,
            IServiceServerCommunicationFactory communicationServerFactory,
            IConfiguratorManager configurationManager,
            IPlatformTools platformTools,
            LogicFactory logicFactory
        ) : base(logicFactory, false)
        {
            _serviceUiHandler = new ServiceUiHandler(actionCenter, configurationManager, platformTools);

            _serviceListener = new ServiceListener(
                communicationServerFactory,
                new HeadlessConnectionFactory(new ConfigureParser(configurationManager, actionCenter.AppSettings.Setup), _serviceUiHandler)
            );
        }

        public void Stopping()
        {
            _serviceUiHandler.Dispose();
            ShutdownBusinessLogic();
            WaitForBusinessLogicThread();
        }

        public override void Dispose()
        {
            _serviceListener.Dispose();
            base.Dispose();
        }

        public void StartService(bool blocking = false)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var exception = (Exception) args.ExceptionObject;
                Log.Fatal($"[App: Unhandled exception '{exception}']");
            };

            _serviceListener.Start();
            StartBusinessLogic();
            if (blocking)
            {
                WaitForBusinessLogicThread();
            }
        }
    }
}
