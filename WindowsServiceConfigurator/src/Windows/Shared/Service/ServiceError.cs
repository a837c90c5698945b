/*
 * Error severity levels for a service, from Ignore at 0 to Critical at 3.
 */
namespace Windows.Shared.Service
{
    public enum ServiceError
    {
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }
}
