using System;
using Shared.Utility;

namespace Shared.Client.Logic.Components.Ui.Interfaces {
    /// <summary>
    /// Reports success whenever the launch (ProcessExecution.OpenUrl: shell execute on Windows)
    /// does not throw. A null process and the exit code are ignored.
    /// </summary>
    public class AlwaysAcceptShortcutHandler : IShortcutHandler {
        public bool HandleUrl(string url) {
            try {
                ProcessExecution.OpenUrl(url);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
