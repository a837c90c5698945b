using System.ServiceProcess;
using Shared.Debug;
using Shared.Service.Interfaces;

namespace Windows.Shared.Service
{
    /// <summary>
    /// Runs a program's service logic as a Windows service: started and stopped by the service
    /// control manager (here mono-service), and told of user session changes.
    /// </summary>
    public class WindowsService : ServiceBase
    {
        private readonly ISystemService _systemService;

        public WindowsService(ISystemService systemService)
        {
            _systemService = systemService;
            CanStop = true;
            CanShutdown = true;
            CanHandleSessionChangeEvent = true;
        }

        public static void Start(ISystemService systemService)
        {
            Start(new WindowsService(systemService));
        }

        public static void Start(WindowsService service)
        {
            Run(service);
        }

        protected override void OnStart(string[] args)
        {
            Log.Info("Service starting");
            _systemService.StartService();
        }

        protected override void OnStop()
        {
            Log.Info("Service stopping");
            _systemService.Stopping();
        }

        protected override void OnShutdown()
        {
            OnStop();
        }
    }
}
