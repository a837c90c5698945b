namespace Shared.Client.App.Interfaces
{
    /// <summary>
    /// Null object pattern
    /// </summary>
    public class NullPlatformTools : IPlatformTools
    {
        /// <summary>
        /// Always reports that it should run, and ignores pause requests.
        /// </summary>
        public bool ShouldIBeRunning => true;
        public bool Pause { set { } }
    }
}
