/*
 * Runs a command line and returns its standard output as one string. ExecuteShell picks /bin/sh
 * -c, or cmd.exe /C on Windows, and passes the whole command through Execute.
 */
using System.Diagnostics;

namespace Shared.Utility
{
    public static class ConsoleExecutor
    {
        public static string Execute(string shellExecutor, string arguments)
        {
            var processInfo = new ProcessStartInfo(shellExecutor, arguments)
                              {
                                  RedirectStandardOutput = true,
                                  UseShellExecute = false,
                                  CreateNoWindow = true
                              };
            var process = new Process {StartInfo = processInfo};

            process.Start();

            // ReadToEnd blocks until the process closes its output. TrimEnd removes any trailing
            // characters found in NewLine, so "abc\r\n" becomes "abc" on Windows.
            return process.StandardOutput.ReadToEnd().TrimEnd(System.Environment.NewLine.ToCharArray());
        }

        public static string ExecuteShell(string arguments)
        {
            string shellExecutor = "/bin/sh";
            string shellExecutorPrefix = "-c";
            if (Debug.PlatformInformation.DetectOs() == Debug.OperatingSystem.Windows)
            {
                shellExecutor = "cmd.exe";
                shellExecutorPrefix = "/C";
            }

            // The arguments are wrapped in double quotes, for example ls -l becomes: -c "ls -l".
            return Execute(shellExecutor, shellExecutorPrefix + " \"" + arguments + "\"");
        }
    }
}
