namespace Shared.Client.DeviceClaims.Interfaces
{
    public class DeviceInfo
    {
        public string DeviceId;
        public string MachineName;
        public string Platform;
    }
}
