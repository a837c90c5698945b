/*
 * Identifies the operating system and pointer width of the running process and turns them into
 * display strings. OS detection goes from the path separator to a native uname call, and the print
 * methods read each enum value's Description attribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Shared.Debug
{
    public static class PlatformInformation
    {
        [DllImport("libc")]
        private static extern int uname(IntPtr buf);

        /// <summary>
        /// Returns the current OS type
        /// </summary>
        /// <returns></returns>
        public static OperatingSystem DetectOs()
        {
            // A backslash separator is taken to mean Windows, so uname is only called on other
            // systems.
            if (Path.DirectorySeparatorChar == '\\')
            {
                return OperatingSystem.Windows;
            }

            if (IsRunningOnDarwin())
            {
                return OperatingSystem.Osx;
            }

            return OperatingSystem.Linux;
        }

        /// <summary>
        /// Returns the current architecture type
        /// </summary>
        /// <returns></returns>
        public static ArchitectureType DetectArchitectureType()
        {
            ArchitectureType architectureType = ArchitectureType.X86;

            // Only pointer size is checked: 8 bytes gives X64 and any other size gives X86.
            if (IntPtr.Size == 8)
            {
                architectureType = ArchitectureType.X64;
            }

            return architectureType;
        }

        private static bool IsRunningOnDarwin()
        {
            var buf = IntPtr.Zero;
            try
            {
                // uname fills a utsname structure whose first field is the null-terminated system
                // name, so an ANSI string read from the buffer start yields it; 8192 bytes is the
                // room allowed for the whole structure.
                buf = Marshal.AllocHGlobal(8192);
                // This is a hacktastic way of getting sysname from uname ()
                if (uname(buf) == 0 && Marshal.PtrToStringAnsi(buf) == "Darwin")
                    return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (buf != IntPtr.Zero)
                    Marshal.FreeHGlobal(buf);
            }
            // Reached on a non-zero uname result, another system name or any exception such as
            // libc failing to load, so DetectOs then reports Linux.
            return false;
        }

        private static string GetCustomDescription(object objEnum)
        {
            var fi = objEnum.GetType().GetField(objEnum.ToString());

            var attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Uses the first DescriptionAttribute on the enum member's field, or the member name
            // when the field has none.
            return (attributes.Length > 0) ? attributes[0].Description : objEnum.ToString();
        }

        private static string Description(this Enum value)
        {
            return GetCustomDescription(value);
        }

        /// <summary>
        /// Returns a string value representation of the current OS.
        /// </summary>
        /// <returns></returns>
        public static string PrintOs()
        {
            return DetectOs().Description();
        }

        /// <summary>
        /// Returns a string value representation of the current Architecture type.
        /// </summary>
        /// <returns></returns>
        public static string PrintArchitectureType()
        {
            return DetectArchitectureType().Description();
        }
    }
}
