/*
 * Turns a processing action into a task that becomes true once OnProcessingDone fires while
 * Processing is false, or false when the timeout in milliseconds elapses first; a timeout of 0
 * waits without limit.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.Ui.Extensions {
    public static class ProcessingActionExtensions {
        public static Task<bool> CreateCompletionTask(this IProcessingAction processingAction, int timeout = 0) {
            var locker = new object();
            var taskCompletionSource = new TaskCompletionSource<bool>();
            var cancellationToken = new CancellationTokenSource(timeout == 0 ? Timeout.Infinite : timeout);
            void OnProcessingDone() {
                // The shared lock and the IsCompleted check let only the first of completion and
                // timeout finish the task, dispose the token source and unhook the handler.
                lock (locker) {
                    if (taskCompletionSource.Task.IsCompleted) return;
                    // An event raised while still processing is ignored, and the handler stays
                    // hooked for the next one.
                    if (processingAction.Processing) return;
                    cancellationToken.Dispose();
                    RemoveEventHandler();
                    taskCompletionSource.TrySetResult(true);
                }
            }
            void RemoveEventHandler() {
                processingAction.OnProcessingDone -= OnProcessingDone;
            }
            void OnCancel() {
                lock (locker) {
                    taskCompletionSource.TrySetResult(false);
                    cancellationToken.Dispose();
                    RemoveEventHandler();
                }
            }
            processingAction.OnProcessingDone += OnProcessingDone;
            cancellationToken.Token.Register(OnCancel);
            return taskCompletionSource.Task;
        }
    }
}
