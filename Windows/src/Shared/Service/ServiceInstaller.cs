/*
 * Wraps the Win32 service control manager API to check, install, start, stop and delete services
 * on the local machine. Each public method opens a manager handle through OpenManager, opens or
 * creates a service handle, acts on it, and closes both handles in nested finally blocks, the
 * service handle before the manager handle. QueryState supplies the current state to all three
 * public operations.
 */
using System;
using System.Runtime.InteropServices;

namespace Windows.Shared.Service
{
    /// <summary>
    /// Values match the Windows service start types used when creating a service.
    /// </summary>
    public enum ServiceBootFlag
    {
        /// <summary>
        /// Of these start types, only AutoStart is used in this file, by InstallAndStart.
        /// </summary>
        Start = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004
    }

    /// <summary>
    /// Values match the Windows service error-control levels.
    /// </summary>
    public enum ServiceError
    {
        /// <summary>
        /// Of these levels, only Normal is used in this file, by InstallAndStart.
        /// </summary>
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }

    /// <summary>
    /// Installs, starts, queries and removes Windows services through the service control
    /// manager. Failures throw ApplicationException.
    /// </summary>
    public static class ServiceInstaller
    {
        /// <summary>
        /// The service type passed to CreateService, meaning the service runs in a process of its
        /// own.
        /// </summary>
        private const int ServiceWin32OwnProcess = 0x00000010;

        /// <summary>
        /// Sequential layout keeps the seven 32-bit fields in declared order, so the struct matches
        /// the native status record that QueryServiceStatus and ControlService fill in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SERVICE_STATUS
        {
            public int ServiceType;
            public ServiceState CurrentState;
            public int ControlsAccepted;
            public int Win32ExitCode;
            public int ServiceSpecificExitCode;
            public int CheckPoint;
            public int WaitHint;
        }

        /// <summary>
        /// SetLastError is set on every import so that Marshal.GetLastWin32Error can put the native
        /// error code into the exception messages.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, ScmAccessRights desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern IntPtr OpenService(IntPtr scManager, string serviceName, ServiceAccessRights desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, ServiceAccessRights desiredAccess,
            int serviceType, ServiceBootFlag startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup,
            IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool StartService(IntPtr service, int numberOfArgs, string[] args);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool ControlService(IntPtr service, ServiceControl control, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CloseServiceHandle(IntPtr handle);

        public static bool ServiceIsInstalled(string serviceName)
        {
            // Any failure to open the service counts as not installed, not only a missing service;
            // a failure to reach the manager still throws from OpenManager.
            return GetServiceStatus(serviceName) != ServiceState.NotFound;
        }

        public static ServiceState GetServiceStatus(string serviceName)
        {
            var scManager = OpenManager(ScmAccessRights.Connect);
            try
            {
                // Only QueryStatus is requested, so this needs less access than Uninstall or
                // InstallAndStart.
                var service = OpenService(scManager, serviceName, ServiceAccessRights.QueryStatus);
                if (service == IntPtr.Zero)
                {
                    // Returning here still runs the outer finally, so the manager handle is
                    // closed.
                    return ServiceState.NotFound;
                }
                try
                {
                    return QueryState(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scManager);
            }
        }

        /// <summary>
        /// Stops the service when it runs, then removes it.
        /// </summary>
        public static void Uninstall(string serviceName)
        {
            var scManager = OpenManager(ScmAccessRights.AllAccess);
            try
            {
                var service = OpenService(scManager, serviceName, ServiceAccessRights.AllAccess);
                if (service == IntPtr.Zero)
                {
                    throw new ApplicationException($"Service '{serviceName}' is not installed.");
                }
                try
                {
                    var status = new SERVICE_STATUS();
                    // A failed query yields Unknown, which differs from Stopped, so a stop request
                    // is sent in that case too.
                    if (QueryState(service) != ServiceState.Stopped)
                    {
                        // The result of the stop request is not checked, and deletion proceeds
                        // either way.
                        ControlService(service, ServiceControl.Stop, ref status);
                    }
                    if (!DeleteService(service))
                    {
                        throw new ApplicationException($"Could not delete service '{serviceName}' (error {Marshal.GetLastWin32Error()}).");
                    }
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scManager);
            }
        }

        /// <summary>
        /// Installs the service (started automatically) unless it is there, and starts it.
        /// </summary>
        public static void InstallAndStart(string serviceName, string displayName, string binaryPath)
        {
            var scManager = OpenManager(ScmAccessRights.AllAccess);
            try
            {
                // An existing service is reused as it is, so displayName and binaryPath only take
                // effect when the service is created here.
                var service = OpenService(scManager, serviceName, ServiceAccessRights.AllAccess);
                if (service == IntPtr.Zero)
                {
                    // Passes no load order group, tag, dependencies, account or password.
                    service = CreateService(scManager, serviceName, displayName, ServiceAccessRights.AllAccess, ServiceWin32OwnProcess,
                        ServiceBootFlag.AutoStart, ServiceError.Normal, binaryPath, null, IntPtr.Zero, null, null, null);
                }
                // Covers both cases: a service that could not be opened and was then not created
                // either. The error code is read right after the failed CreateService call.
                if (service == IntPtr.Zero)
                {
                    throw new ApplicationException($"Could not install service '{serviceName}' (error {Marshal.GetLastWin32Error()}).");
                }
                try
                {
                    // The && short-circuits, so StartService is only called when the service is
                    // not already Running. A failed state query gives Unknown, which also leads to
                    // a start attempt.
                    if (QueryState(service) != ServiceState.Running && !StartService(service, 0, null))
                    {
                        throw new ApplicationException($"Could not start service '{serviceName}' (error {Marshal.GetLastWin32Error()}).");
                    }
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scManager);
            }
        }

        internal static IntPtr OpenManager(ScmAccessRights rights)
        {
            // Null machine and database names select the local machine and its default database.
            var scManager = OpenSCManager(null, null, rights);
            if (scManager == IntPtr.Zero)
            {
                // Because it throws here, callers never receive a zero handle; they own the
                // returned handle and must close it.
                throw new ApplicationException($"Could not connect to the service control manager (error {Marshal.GetLastWin32Error()}).");
            }
            return scManager;
        }

        internal static ServiceState QueryState(IntPtr service)
        {
            var status = new SERVICE_STATUS();
            // Reports Unknown instead of throwing when the query fails.
            return QueryServiceStatus(service, ref status) ? status.CurrentState : ServiceState.Unknown;
        }
    }
}
