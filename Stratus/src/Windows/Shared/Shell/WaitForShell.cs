using System;
using System.Runtime.InteropServices;
using Shared.Debug;

namespace Windows.Shared.Shell
{
    public static class WaitForShell
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Polls for the taskbar window until it exists or the time is up.
        /// </summary>
        public static bool WaitForTrayLoaded(int timeoutMs)
        {
            var waited = 0;
            while (FindWindow("Shell_TrayWnd", null) == IntPtr.Zero)
            {
                if (waited >= timeoutMs)
                {
                    Log.Warn("The taskbar did not load in time.");
                    return false;
                }
                System.Threading.Thread.Sleep(500);
                waited += 500;
            }
            return true;
        }
    }
}
