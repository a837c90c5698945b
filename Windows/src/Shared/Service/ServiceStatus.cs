using System;
using System.Threading;
using Shared.Debug;

namespace Windows.Shared.Service
{
    /// <summary>
    /// Stops an installed service through the service control manager.
    /// </summary>
    public static class ServiceStatus
    {
        private const int StopTimeoutMs = 30000;

        /// <summary>
        /// Asks the service to stop and waits until it has; a service that is not installed or
        /// not running is left as it is.
        /// </summary>
        public static void StopServiceAndWaitForExit(string serviceName)
        {
            var scManager = ServiceInstaller.OpenManager(ScmAccessRights.Connect);
            try
            {
                var service = ServiceInstaller.OpenService(scManager, serviceName, ServiceAccessRights.Stop | ServiceAccessRights.QueryStatus);
                if (service == IntPtr.Zero)
                {
                    Log.Info($"Service '{serviceName}' is not installed.");
                    return;
                }
                try
                {
                    var status = new ServiceInstaller.SERVICE_STATUS();
                    if (ServiceInstaller.QueryState(service) != ServiceState.Stopped)
                    {
                        ServiceInstaller.ControlService(service, ServiceControl.Stop, ref status);
                    }
                    for (var waited = 0; ServiceInstaller.QueryState(service) != ServiceState.Stopped; waited += 250)
                    {
                        if (waited >= StopTimeoutMs)
                        {
                            throw new ApplicationException($"Service '{serviceName}' did not stop.");
                        }
                        Thread.Sleep(250);
                    }
                }
                finally
                {
                    ServiceInstaller.CloseServiceHandle(service);
                }
            }
            finally
            {
                ServiceInstaller.CloseServiceHandle(scManager);
            }
        }
    }
}
