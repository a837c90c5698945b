/*
 * Drives a WebsocketConnectionLogic on its own long-running thread until it is disposed. Each loop
 * passes a full TimeBetweenPings to Update, so every pass sends a ping and then waits 5000 ms.
 * Dispose cancels the token, which ends the wait early and stops the loop. An IOException raised
 * while sending ends the thread with a debug log line.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Debug;
using Shared.Utility.Thread;

namespace Shared.Websocket
{
    public class WebsocketConnectionLogicUpdater : IDisposable
    {
        private readonly WebsocketConnectionLogic _logic;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly string _name;

        public WebsocketConnectionLogicUpdater(WebsocketConnectionLogic logic, string name)
        {
            _logic = logic;
            _cancellationTokenSource = new CancellationTokenSource();
            _name = name;
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        public void Run()
        {
            LongThread.Run(() =>
            {
                try
                {
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        _logic.Update((TimePassed) WebsocketConnectionLogic.TimeBetweenPings);
                        try
                        {
                            // A cancelled wait throws OperationCanceledException, which is
                            // swallowed here so the while condition can see the cancellation and
                            // leave the loop.
                            Task.Delay((int) (WebsocketConnectionLogic.TimeBetweenPings * 1000))
                                .Wait(_cancellationTokenSource.Token);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    Log.Debug("Connection closed.");
                }
            }, _name + " Websocket Updater");
        }
    }
}
