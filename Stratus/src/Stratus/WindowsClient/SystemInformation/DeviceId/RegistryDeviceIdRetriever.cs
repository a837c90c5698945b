/*
 * Reads a device id string from a fixed key under HKEY_LOCAL_MACHINE and accepts it only when it
 * parses as a GUID. A missing, empty or non-GUID value yields None.
 */
using Microsoft.Win32;
using Optional;
using System;
using Windows.Shared.SettingsManagement;

namespace Stratus.WindowsClient.SystemInformation.DeviceId
{
    public class RegistryDeviceIdRetriever : Interfaces.IDeviceIdRetriever
    {
        private const string DeviceIdRegistryKey = "deviceId";

        public Option<string> RetrieveDeviceId()
        {
            string deviceId = null;

            var manager = new RegistryManager(RegistryHive.LocalMachine, RegistryView.Default, "Software\\\\Eldemex\\\\EvsaTix");
            var registryDeviceId = manager.ReadString(DeviceIdRegistryKey);
            
            if (string.IsNullOrEmpty(registryDeviceId))
            {
                return Option.None<string>();
            }

            // Any form Guid.TryParse accepts, braced or not, comes back as lowercase hex with
            // hyphens. A non-GUID string leaves deviceId null, so the method falls through to
            // None.
            if (Guid.TryParse(registryDeviceId, out var guid))
            {
                deviceId = guid.ToString();
            }

            if (!string.IsNullOrEmpty(deviceId))
            {
                return Option.Some(deviceId);
            }

            return Option.None<string>();
        }
    }
}
