/*
 * Bit flags for access to a single service.
 */
using System;

namespace Windows.Shared.Service
{
    [Flags]
    public enum ServiceAccessRights
    {
        QueryConfig = 0x00000001,
        ChangeConfig = 0x00000002,
        QueryStatus = 0x00000004,
        EnumerateDependants = 0x00000008,
        Start = 0x00000010,
        Stop = 0x00000020,
        PauseContinue = 0x00000040,
        Interrogate = 0x00000080,
        UserDefinedControl = 0x00000100,
        Delete = 0x00010000,
        StandardRightsRequired = 0xF0000,
        /// <summary>
        /// Evaluates to 0xF0000 | 0x1FF = 0xF01FF; Delete (0x10000) is not listed, but its bit
        /// already lies inside 0xF0000.
        /// </summary>
        AllAccess = StandardRightsRequired | QueryConfig | ChangeConfig | QueryStatus | EnumerateDependants |
                    Start | Stop | PauseContinue | Interrogate | UserDefinedControl
    }
}
