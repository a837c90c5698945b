/*
 * Client variants Full, Lite, Headless, Sso and Iot; Full is the enum's default value.
 */
namespace Shared.Client.DeviceClaims
{
    public enum ClientType
    {
        Full,
        Lite,
        Headless,
        Sso,
        Iot
    }
}
