/*
 * Mirror of the registry-first retriever: it asks WMI first and falls back to the registry only
 * when WMI yields None.
 */
using Optional;

namespace Stratus.WindowsClient.SystemInformation.DeviceId
{
    public class WmicFirstRegistryBackup : Interfaces.IDeviceIdRetriever
    {
        private readonly Interfaces.IDeviceIdRetriever _retriever;
        private readonly Interfaces.IDeviceIdRetriever _retriever2;

        public WmicFirstRegistryBackup()
        {
            _retriever = new WmicDeviceIdRetriever();
            _retriever2 = new RegistryDeviceIdRetriever();
        }

        public Option<string> RetrieveDeviceId()
        {
            var deviceId = _retriever.RetrieveDeviceId();
            // WMI retries before it gives up, so the registry fallback is reached only after that
            // delay.
            return deviceId.Else(_retriever2.RetrieveDeviceId);
        }
    }
}
