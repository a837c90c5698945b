/*
 * Hosts the business logic built by the given factory and runs a service listener beside it. The
 * listener can be recreated on request. Run starts both and returns at once. RunUntilExit starts
 * both, blocks until the business logic thread ends, and then disposes the listener. The
 * constructor registers an app-domain handler that logs every unhandled exception as fatal.
 */
using System;
using Shared.Client.Logic;
using Shared.Client.Service;
using Shared.Debug;

namespace Shared.Client.App
{
    public class App : ApplicationContext
    {
        private const bool _isDebug = false;
        public const bool DefaultQuitOnConnectionLost = true;
        private readonly IServiceListenerFactory _serviceListenerFactory;
        private IServiceListener _serviceListener;

        public App(
            LogicFactory logicConfig,
            IServiceListenerFactory serviceListenerFactory
        ) : base(logicConfig, true)
        {
            _serviceListenerFactory = serviceListenerFactory;

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var exception = (Exception) args.ExceptionObject;
                Log.Fatal($"[App: Unhandled exception '{exception}']");
            };
        }

        public static TReturnType EvaluateIfRelease<TReturnType>(Func<TReturnType> func)
        {
            return func();
        }

        public override void Dispose()
        {
            _serviceListener?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Any previous listener is disposed before a new one is created from the factory and
        /// started, so the field holds at most one listener at a time.
        /// </summary>
        public void RestartServiceListener()
        {
            _serviceListener?.Dispose();

            _serviceListener = _serviceListenerFactory.CreateServiceListener();
            _serviceListener.Start();
        }

        public void RunUntilExit()
        {
            RunLogic();
        }

        public void Run()
        {
            StartBusinessLogic();
            RestartServiceListener();
        }

        private void RunLogic()
        {
            StartBusinessLogic();
            RestartServiceListener();
            WaitForBusinessLogicThread();
            _serviceListener?.Dispose();
        }
    }
}
