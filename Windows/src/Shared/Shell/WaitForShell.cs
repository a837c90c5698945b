/*
 * Declares the user32 FindWindow import, which returns a window handle or IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Windows.Shared.Shell
{
    public static class WaitForShell
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
