/*
 * Retrieves the device id from the registry first and asks WMI only when that gives None. Else
 * receives a method group, so the slower WMI query and its retries run only on that fallback.
 */
using Optional;

namespace Stratus.WindowsClient.SystemInformation.DeviceId
{
    public class RegistryFirstWmicBackup : Interfaces.IDeviceIdRetriever
    {
        private readonly Interfaces.IDeviceIdRetriever _retriever;
        private readonly Interfaces.IDeviceIdRetriever _retriever2;

        public RegistryFirstWmicBackup()
        {
            _retriever = new RegistryDeviceIdRetriever();
            _retriever2 = new WmicDeviceIdRetriever();
        }

        public Option<string> RetrieveDeviceId()
        {
            var deviceId = _retriever.RetrieveDeviceId();
            return deviceId.Else(_retriever2.RetrieveDeviceId);
        }
    }
}
