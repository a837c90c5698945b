/*
 * Start types for a service, numbered 0 through 4, with Start as 0.
 */
namespace Windows.Shared.Service
{
    public enum ServiceBootFlag
    {
        Start = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004
    }
}
