namespace Shared.Client.Logic.Components.ControlChannel
{
    /// <summary>
    /// Returned from BeginLogin and BeginUpdateTokens when these functions are non-blocking. 
    /// This interface is used to let the application know that the request has a result.
    /// </summary>
    public interface IControlChannelRequestHandler<out T>
    {
        /// <summary>
        /// Returns the value of the request.
        /// It is assumed WaitForResult() will be called before calling GetResult().
        /// </summary>
        T GetResult();
        
        /// <summary>
        /// Non-blocking call to check if result has been collected
        /// </summary>
        bool ResultCollected();

        /// <summary>
        /// Block until result was collected.
        /// </summary>
        void WaitForResult();
    }
}
