/*
 * Runs .ps1 scripts through powershell in a hidden window, with no profile, no prompts and a
 * RemoteSigned execution policy for that process only.
 */
using System.Diagnostics;

namespace Stratus.WindowsClient.Script
{
    /// <summary>
    /// Read more about ExecutionPolicy here
    /// https://docs.microsoft.com/en-us/powershell/module/microsoft.powershell.core/about/about_execution_policies
    /// </summary>
    internal class PowerShellScriptExtension : WindowsScriptExtension
    {
        public override ProcessStartInfo CreateProcessInfo(string filePath, string args)
        {
            // The path is quoted but args is appended as given: C:\s\a.ps1 with args -x 1 gives
            // -File "C:\s\a.ps1" -x 1.
            return new ProcessStartInfo
            {
                FileName = "powershell",
                Arguments = "-inputformat none -ExecutionPolicy RemoteSigned -NonInteractive -NoProfile -File \"" + filePath + "\" " + args,
                WindowStyle = ProcessWindowStyle.Hidden
            };
        }

        public PowerShellScriptExtension() : base(".ps1")
        {
        }
    }
}
