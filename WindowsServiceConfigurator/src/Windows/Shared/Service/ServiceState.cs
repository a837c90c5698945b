/*
 * Service states; Stopped to Paused run 1 through 7, while Unknown (-1) and NotFound (0) sit
 * outside that range.
 */
namespace Windows.Shared.Service
{
    public enum ServiceState
    {
        Unknown = -1,
        NotFound = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }
}
