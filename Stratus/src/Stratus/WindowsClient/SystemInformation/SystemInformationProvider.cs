/*
 * Gathers the operating-system, device and session facts the client reports. OS name and version
 * come from WMI and are cached on the instance, and the device id comes from the injected
 * retriever. Firewall, domain, idle-time and admin status are queried from Windows on each call.
 * OsInformation reads DeviceInfo for the machine name, so every OS lookup also runs a device-id
 * retrieval. Failures in the firewall, domain and idle-time queries become fallback values (false,
 * no domain, zero) rather than exceptions.
 */
using Shared.Base.Types;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;
using Shared.Utility.Version;
using Stratus.WindowsClient.SystemInformation.DeviceId.Interfaces;
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using Shared.Utility;

namespace Stratus.WindowsClient.SystemInformation
{
    internal class SystemInformationProvider : ISystemInformationProvider
    {
        private readonly IDeviceIdRetriever _deviceIdRetriever;
        /// <summary>
        /// Cached WMI answers. Null or empty means not fetched yet, so a failed lookup is retried
        /// on the next call.
        /// </summary>
        private string _osCaption;
        private string _osVersion;

        public SystemInformationProvider(IDeviceIdRetriever deviceIdRetriever)
        {
            _deviceIdRetriever = deviceIdRetriever;
        }

        public Os OsInformation
        {
            get
            {
                var osName = GetOsName();
                var osVersion = GetOsVersion();
                // This reflects the OS, not the process: a 32-bit process on 64-bit Windows still
                // reports x64.
                var osArchitecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

                // DeviceInfo here is the property below, so each call builds a new DeviceInfo and
                // asks the retriever for the id just to get MachineName.
                var osInfo = new Os(osName, "windows", osVersion, "desktop", osArchitecture, DeviceInfo.MachineName);

                return osInfo;
            }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                // A new object is built on every read. When the retriever finds nothing, DeviceId
                // is null rather than an exception being thrown.
                var deviceInfo = new DeviceInfo
                {
                    DeviceId = _deviceIdRetriever.RetrieveDeviceId().ValueOr(null as string),
                    MachineName = Environment.MachineName,
                    Platform = "desktop.windows.all",
                };
                return deviceInfo;
            }
        }

        public bool IsAdmin()
        {
            return WindowsPrincipalHelper.IsCurrentUserAdministrator();
        }

        public string GetClientVersion()
        {
            return ApplicationVersion.Current().Version;
        }

        public string GetOsName()
        {
            if(string.IsNullOrEmpty(_osCaption))
            {
                _osCaption = WMIHandler.GetWMIInfo("os", "Caption")?.Trim();
            }

            // Only null maps to "Unknown". An empty line from WMI is returned as an empty string
            // and fetched again on the next call.
            return _osCaption ?? "Unknown";
        }

        public string GetOsVersion()
        {
            if(string.IsNullOrEmpty(_osVersion))
            {
                _osVersion = WMIHandler.GetWMIInfo("os", "Version")?.Trim();
            }

            // Same caching and fallback rule as GetOsName.
            return _osVersion ?? "Unknown";
        }

        public string GetLocale()
        {
            // Uses the installed UI culture in lowercase; for example, "en-US" becomes "en-us".
            return CultureInfo.InstalledUICulture.Name.ToLower();
        }

        public bool IsFirewallEnabled()
        {
            try
            {
                // Late-bound COM: the firewall manager's
                // LocalPolicy.CurrentProfile.FirewallEnabled is read through reflection. If the
                // ProgID is not registered, type is null, CreateInstance throws, and the catch
                // below handles it.
                var type = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                var obj = Activator.CreateInstance(type);
                var firewallPolicy = obj.GetType().InvokeMember("LocalPolicy", BindingFlags.GetProperty, null, obj, new object[] { });
                var firewallProfileCurrentProfile = firewallPolicy.GetType().InvokeMember("CurrentProfile", BindingFlags.GetProperty, null, firewallPolicy, new object[] { });
                return (bool)firewallProfileCurrentProfile.GetType().InvokeMember("FirewallEnabled", BindingFlags.GetProperty, null, firewallProfileCurrentProfile, new object[] { });
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to retrieve firewall status. {e.Message}");
                Log.Debug(e.ToString());
                // Any failure reads as the firewall being disabled.
                return false;
            }
        }

        public ComparableDictionary GetCustomSystemInformation()
        {
            var domainName = GetDomainName();

            // An empty name, or the null returned when the lookup throws, counts as not joined to
            // a domain; domainName is then left out of the dictionary.
            var isDomain = !string.IsNullOrEmpty(domainName);

            var customClaimsInfo = new ComparableDictionary(new System.Collections.Generic.Dictionary<string, object>
            {
                { "isDomain", isDomain }
            });

            if (isDomain)
            {
                customClaimsInfo["domainName"] = domainName;
            }

            return customClaimsInfo;
        }

        private static string GetDomainName()
        {
            try
            {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ComparableList MacAddresses
        {
            get => DeviceClaimCollector.GetMacAddresses();
        }

        public int SystemIdleTime
        {
            get
            {
                // GetLastInputInfo requires cbSize to hold the struct size, 8 bytes for two uints,
                // before the call.
                LastInputInfo lastInputInfo = new LastInputInfo
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(LastInputInfo))
                };

                if (GetLastInputInfo(ref lastInputInfo))
                {
                    // Idle time in miliseconds divided by milisecons in a seconds.
                    return (int)(((uint)Environment.TickCount - lastInputInfo.dwTime) / 1000);
                }

                Log.Warn("Failed to get system idle time.");
                // A failed call is reported as zero seconds idle.
                return 0;
            }
        }

        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo lastInputInfo);

        /// <summary>
        /// Field order must match the Win32 LASTINPUTINFO layout: the size first, then the tick
        /// count of the last input.
        /// </summary>
        private struct LastInputInfo
        {
            public uint cbSize;
            public uint dwTime;
        }
    }
}
