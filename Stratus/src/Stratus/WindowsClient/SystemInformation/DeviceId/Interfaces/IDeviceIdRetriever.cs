using Optional;

namespace Stratus.WindowsClient.SystemInformation.DeviceId.Interfaces
{
    /// <summary>
    /// Gives no value when no device ID can be found; both applications treat that as fatal.
    /// </summary>
    public interface IDeviceIdRetriever
    {
        Option<string> RetrieveDeviceId();
    }
}
