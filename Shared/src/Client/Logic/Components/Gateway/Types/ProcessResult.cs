namespace Shared.Client.Logic.Components.Gateway.Types
{
    /// <summary>
    /// Outcome of one step of a gateway connection; only Continue asks to be called again.
    /// </summary>
    public enum ProcessResult
    {
        /// <summary>
        /// The connection process is still working, come back later
        /// </summary>
        Continue,
        
        /// <summary>
        /// The connection was attempted, but was not successful
        /// </summary>
        Failed,
        
        /// <summary>
        /// The connection process has succeeded
        /// </summary>
        Success,
        
        /// <summary>
        /// The connection process was aborted
        /// </summary>
        Aborted
    }
}
