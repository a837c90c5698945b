using System;
using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;

namespace Shared.Client.DeviceClaims.Implementations
{
    public class NullSystemInformationProvider : ISystemInformationProvider
    {
        public Os OsInformation
        {
            get
            {
                string os;
                string name = os = PlatformInformation.PrintOs();
                string arch = PlatformInformation.PrintArchitectureType();
                return new Os(os, name, "x", "desktop", arch, DeviceInfo.MachineName, null);
            }
        }

        public DeviceInfo DeviceInfo => new DeviceInfo
        {
            DeviceId = Guid.NewGuid().ToString(),
            MachineName = null,
            Platform = "all"
        };

        public bool IsAdmin()
        {
            return false;
        }

        public string GetClientVersion()
        {
            return "1.0";
        }

        public string GetLocale()
        {
            return "en_us";
        }

        public ComparableDictionary GetCustomSystemInformation()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("custom", "custom1");
            return new ComparableDictionary(dict);
        }
        
        public bool IsFirewallEnabled()
        {
            return false;
        }

        public ComparableList MacAddresses => DeviceClaimCollector.GetMacAddresses();

        public int SystemIdleTime => 0;
    }
}
