using System;
using System.Runtime.InteropServices;
using Shared.Debug;

namespace Windows.Shared.Shell
{
    public static class WaitForShell
    {
        /// <summary>
        /// Declared here but not called in this class.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
