/*
 * Runs .vbs scripts through cscript in a hidden window, with the banner suppressed by //Nologo,
 * the path quoted and args appended as given.
 */
using System.Diagnostics;

namespace Stratus.WindowsClient.Script
{
    internal class VbScriptExtension : WindowsScriptExtension
    {
        public override ProcessStartInfo CreateProcessInfo(string filePath, string args)
        {
            return new ProcessStartInfo
            {
                FileName = "cscript",
                Arguments = "//Nologo \"" + filePath + "\" " + args,
                WindowStyle = ProcessWindowStyle.Hidden
            };
        }

        public VbScriptExtension() : base(".vbs")
        {
        }
    }
}
