using System.Diagnostics;
using System.Linq;
using Shared.Debug;

namespace Windows.Shared.Utils
{
    /// <summary>
    /// Closes and waits for programs by their process name.
    /// </summary>
    public static class ProcessUtils
    {
        /// <summary>
        /// Asks each process of that name to close, and kills those still running after the
        /// timeout when kill is set.
        /// </summary>
        public static void CloseProcess(string name, bool kill, int timeoutMs)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                Log.Info($"Closing process '{name}' ({process.Id})");
                process.CloseMainWindow();
                if (!process.WaitForExit(timeoutMs) && kill)
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// True when no process of that name is left within the timeout.
        /// </summary>
        public static bool WaitForProcToExit(string name, int timeoutMs)
        {
            return Process.GetProcessesByName(name).All(process => process.WaitForExit(timeoutMs));
        }
    }
}
