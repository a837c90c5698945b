/*
 * Exposes device facts such as OS details, MAC addresses, admin rights, locale, firewall state,
 * idle time and a dictionary of custom system entries.
 */
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces
{
    public interface ISystemInformationProvider
    {
        DeviceInfo DeviceInfo { get; }

        Os OsInformation { get; }

        ComparableList MacAddresses { get; }

        bool IsAdmin();

        string GetClientVersion();

        string GetLocale();

        bool IsFirewallEnabled();

        int SystemIdleTime { get; }

        ComparableDictionary GetCustomSystemInformation();
    }
}
