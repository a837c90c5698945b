/*
 * ShouldIBeRunning is simply the negation of Pause, so the client runs unless it is paused.
 */
using Shared.Client.App.Interfaces;

namespace Stratus.WindowsClient.SettingsManagement
{
    public class AlwaysOnHeadlessPlatformTools : IPlatformTools
    {
        public bool ShouldIBeRunning => !Pause;

        public bool Pause { get; set; }
    }
}
