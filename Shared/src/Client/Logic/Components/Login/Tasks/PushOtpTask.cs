/*
 * Plain holder for a running task plus canceled and has-result flags, with no logic of its own.
 */
using System.Threading.Tasks;

namespace Shared.Client.Logic.Components.Login.Tasks
{
    public class PushOtpTask
    {
        public PushOtpTask()
        {
        }

        public Task Task { get; set; }
        public bool Canceled;
        public bool HasResult;
    }
}
