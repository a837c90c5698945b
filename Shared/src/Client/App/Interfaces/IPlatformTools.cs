/*
 * Platform hooks: a run check that can only be read and a pause switch that can only be set.
 */
namespace Shared.Client.App.Interfaces
{
    public interface IPlatformTools
    {
        bool ShouldIBeRunning { get; }
        bool Pause { set; }
    }
}
