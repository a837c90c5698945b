using System;
using System.Diagnostics;

namespace Shared.Client.Logic.Components.Ui.Interfaces {
    /// <summary>
    /// Reports success whenever the shell launch does not throw. A null process and the exit code
    /// are ignored.
    /// </summary>
    public class AlwaysAcceptShortcutHandler : IShortcutHandler {
        public bool HandleUrl(string url) {
            try {
                Process.Start(new ProcessStartInfo {FileName = url, UseShellExecute = true});
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
