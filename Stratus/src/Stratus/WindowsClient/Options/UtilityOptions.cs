/*
 * Declares a hidden `utility` verb with optional switches to wait for the tray, open a process, or
 * start RDP or SSH.
 */
using CommandLine;
using WindowsShared.CommandLine;

namespace Stratus.WindowsClient.Options
{
    [Verb("utility", HelpText = "Use for extra utility options", Hidden = true)]
    public class UtilityOptions : WindowsOptions
    {
        [Option('w', "waitforwindows", Required = false, Default = false, HelpText = "Wait for Windows Tray to load and then return")]
        public bool WaitForWindows { get; set; }

        /// <summary>
        /// This option and the RDP and SSH options below stay null when not given.
        /// </summary>
        [Option('o', "openprocess", Required = false, Default = null, HelpText = "Open process")]
        public string OpenProcess { get; set; }

        [Option('r', "rdp", Required = false, Default = null, HelpText = "Rdp Process for Windows")]
        public string Rdp { get; set; }

        [Option('s', "ssh", Required = false, Default = null, HelpText = "Ssh Process for Windows")]
        public string Ssh { get; set; }
    }
}
