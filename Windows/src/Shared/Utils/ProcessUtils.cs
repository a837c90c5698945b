using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
            foreach (var process in FindProcesses(name))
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
            return FindProcesses(name).All(process => process.WaitForExit(timeoutMs));
        }

        /// <summary>
        /// Under Mono a program's process is named "mono"; it is found by the program in its
        /// command line.
        /// </summary>
        private static IEnumerable<Process> FindProcesses(string name)
        {
            var processes = Process.GetProcessesByName(name);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return processes;
            }
            return processes.Concat(Process.GetProcessesByName("mono").Where(process => CommandLine(process).Contains(name + ".exe")));
        }

        private static string CommandLine(Process process)
        {
            try
            {
                return File.ReadAllText($"/proc/{process.Id}/cmdline").Replace('\0', ' ');
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }
    }
}
