using System;
using System.Diagnostics;

namespace Shared.Client.Logic.Components.Ui.Interfaces {
    /// <summary>
    /// Opens a URL through the shell and treats a quick non-zero exit as failure.
    /// </summary>
    public class BasicShortcutHandler : IShortcutHandler {
        public bool HandleUrl(string url) {
            // start process, give time to finish and use exitCode to decide if browser could be opened
            try {
                // A null process means no new process handle came back, for example when an
                // already running application took the URL.
                var process = Process.Start(new ProcessStartInfo {FileName = url, UseShellExecute = true});
                if (process == null) return false;
                // Waits at most 300 ms. A launcher that is still running after that counts as
                // success.
                process.WaitForExit(300);
                if (process.HasExited && process.ExitCode != 0) return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
