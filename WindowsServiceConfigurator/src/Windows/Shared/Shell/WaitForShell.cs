/*
 * Declares a P/Invoke binding to user32 FindWindow; SetLastError lets a caller read the Win32
 * error through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Windows.Shared.Shell
{
    public static class WaitForShell
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
