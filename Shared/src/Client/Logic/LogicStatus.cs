namespace Shared.Client.Logic
{
    /// <summary>
    /// Tells the scheduler whether a component still needs Process calls.
    /// </summary>
    public enum LogicStatus
    {
        /// <summary>
        /// Component wants processing
        /// </summary>
        Working,
        
        /// <summary>
        /// Component is idle
        /// </summary>
        Idle,
    }
}
