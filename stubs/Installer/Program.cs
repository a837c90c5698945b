// Stand-in for the client's installer (an NSIS setup program on Windows), which is not part of
// this repository. It installs nothing: it records that it ran, where from and with which
// arguments, in the file named by STRATUS_INSTALLER_LOG (default /tmp/stratus-installer.log), and
// ends with exit code 0, or with the code given as --exit-code N (a failing install).
using System;
using System.IO;
using System.Reflection;

namespace Installer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var log = Environment.GetEnvironmentVariable("STRATUS_INSTALLER_LOG");
            File.AppendAllText(string.IsNullOrEmpty(log) ? "/tmp/stratus-installer.log" : log,
                $"installer {Assembly.GetEntryAssembly().Location} ran with: {string.Join(" ", args)}{Environment.NewLine}");
            var at = Array.IndexOf(args, "--exit-code");
            return at >= 0 ? int.Parse(args[at + 1]) : 0;
        }
    }
}
