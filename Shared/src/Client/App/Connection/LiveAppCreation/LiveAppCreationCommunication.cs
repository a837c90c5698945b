/*
 * Waits for the UI's ready call over a JSON-RPC channel and then produces the live app. The
 * constructor builds a JsonRpcWorker around a LiveAppCreationRpcService that points back to this
 * object. CreateReadyTask starts the worker and returns a pending task. When ready reaches
 * CreateLiveApp, an EmpowerLiveApp is built on the same worker, its UpgradeService is called, and
 * it completes the task.
 */
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Communication.JsonRpc;

namespace Shared.Client.App.Connection.LiveAppCreation
{
    public class LiveAppCreationCommunication
    {
        private readonly IActionCenterConsumer _actionCenter;
        private readonly bool _isMainConnection;
        private readonly JsonRpcWorker _readyRpc;
        private readonly TaskCompletionSource<EmpowerLiveApp> _readyTaskSource;

        public LiveAppCreationCommunication(IActionCenterConsumer actionCenter, ITextMessageCommunication communication, bool isMainConnection)
        {
            _actionCenter = actionCenter;
            _isMainConnection = isMainConnection;

            var liveAppCreationRpcService = new LiveAppCreationRpcService(this);
            _readyRpc = new JsonRpcWorker(liveAppCreationRpcService, communication, "UI Ready worker", isMainConnection);
            _readyTaskSource = new TaskCompletionSource<EmpowerLiveApp>();
        }
        public Task<EmpowerLiveApp> CreateReadyTask()
        {
            _readyRpc.Start();

            return _readyTaskSource.Task;
        }

        public void CreateLiveApp(ReadyParams readyParams)
        {
            var liveApp = new EmpowerLiveApp(_readyRpc, _actionCenter, readyParams, _isMainConnection);
            liveApp.UpgradeService();
            // TaskCompletionSource.SetResult throws if the task is already completed, so a second
            // ready call fails here.
            _readyTaskSource.SetResult(liveApp);
        }
    }
}
