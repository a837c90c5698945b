/*
 * Overrides the base claim provider's service and registry checks with Windows calls. Service
 * status and display names come from ServiceController, and registry lookups go through
 * RegistryManager against the 64-bit view.
 */
using Microsoft.Win32;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Implementations;
using System;
using System.Linq;
using System.ServiceProcess;
using Windows.Shared.SettingsManagement;

namespace Stratus.WindowsClient.SystemInformation
{
    public class OnDemandClaimProvider : DefaultOnDemandClaimProvider
    {
        public override bool ServiceRunning(string serviceName)
        {
            try
            {
                using (var sc = new ServiceController(serviceName))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (InvalidOperationException)
            {
                // ServiceController raises InvalidOperationException when the named service is not
                // installed, so an unknown name counts as not running.
                return false;
            }
        }

        public override ComparableList ServiceList()
        {
            try
            {
                return new ComparableList(ServiceController.GetServices().Select(service => service.DisplayName).ToList());
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // If enumerating services fails with a Win32 error, an empty list is reported
                // instead of an exception.
                return new ComparableList(new System.Collections.Generic.List<string>());
            }
        }

        public override bool RegExists(string path)
        {
            // Registry64 is forced, so a 32-bit process still sees the native registry rather than
            // the WOW6432Node redirect.
            return RegistryManager.RegKeyExists(new RegistryQuery(path), RegistryView.Registry64);
        }

        public override string RegQuery(string path)
        {
            return RegistryManager.ReadRegValue(new RegistryQuery(path), RegistryView.Registry64);
        }
    }
}
