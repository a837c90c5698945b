/*
 * Bit flags for service control manager access. AllAccess ORs StandardRightsRequired 0xF0000 with
 * the six low bits 0x3F, giving 0xF003F.
 */
using System;

namespace Windows.Shared.Service
{
    [Flags]
    public enum ScmAccessRights
    {
        Connect = 0x0001,
        CreateService = 0x0002,
        EnumerateService = 0x0004,
        Lock = 0x0008,
        QueryLockStatus = 0x0010,
        ModifyBootConfig = 0x0020,
        StandardRightsRequired = 0xF0000,
        AllAccess = StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig
    }
}
