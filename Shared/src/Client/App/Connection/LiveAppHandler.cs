/*
 * Accepts incoming UI connections and turns each one into an EmpowerLiveApp once the peer's ready
 * signal arrives. Live connections are tracked in a list guarded by its own lock. At most one
 * connection at a time is the main connection, and none when limited RPC is on; the main slot is
 * freed when that connection disconnects. Each accepted connection gets a worker thread that waits
 * for disconnection, then removes and disposes it, shutting the client down first when the main
 * one is lost and quitting is enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;
using Shared.Utility.Thread;

namespace Shared.Client.App.Connection
{
    public class LiveAppHandler
    {
        private CancellationTokenSource _readyTaskCancellationToken;
        private readonly IActionCenterConsumer _actionCenter;
        private readonly bool _quitOnConnectionLost;
        private readonly bool _useLimitedRpc;
        private bool _mainConnectionAvailable = true;

        private readonly List<EmpowerLiveApp> _connections = new List<EmpowerLiveApp>();

        public LiveAppHandler(IActionCenterConsumer actionCenter, bool quitOnConnectionLost, bool useLimitedRpc = false)
        {
            _actionCenter = actionCenter;
            _quitOnConnectionLost = quitOnConnectionLost;
            _useLimitedRpc = useLimitedRpc;
        }

        public void Dispose(bool killConnections)
        {
            if(killConnections)
                KillConnections();
            // Cancelling releases a CreateLiveApp call that is blocked in ReceiveReady; that call
            // then returns null.
            _readyTaskCancellationToken?.Cancel();
        }

        private void KillConnections()
        {
            lock (_connections)
            {
                foreach (var connection in _connections)
                    connection.Dispose();
                _connections.Clear();
            }
        }

        public IDisposable CreateLiveApp(ITextMessageCommunication communication)
        {
            bool isMainConnection;
            lock (_connections)
            {
                // The main slot is claimed under the lock so two concurrent connections cannot
                // both become main. For example, with limited RPC off, the first connection gets
                // true, and a second one arriving before the first disconnects gets false.
                isMainConnection = !_useLimitedRpc && _mainConnectionAvailable;
                if(isMainConnection)
                    _mainConnectionAvailable = false;
            }
            Log.Debug($"New incoming connection is main? '{isMainConnection}'");

            EmpowerLiveApp liveApp;
            try
            {
                liveApp = ReceiveReady(communication, isMainConnection);
            }
            catch(IOException)
            {
                // A cancelled ready wait reaches this point as IOException and yields null; any
                // other failure from ReceiveReady propagates to the caller.
                return null;
            }
            StartLiveAppConnection(liveApp);
            return liveApp;
        }

        private EmpowerLiveApp ReceiveReady(
            ITextMessageCommunication communication,
            bool isReallyMainConnection)
        {
            var liveAppCreation = new LiveAppCreationCommunication(_actionCenter, communication, isReallyMainConnection);
            try
            {
                var readyTask = liveAppCreation.CreateReadyTask();
                // A new token source is created on every call, so Dispose cancels only the most
                // recent ready wait.
                _readyTaskCancellationToken = new CancellationTokenSource();
                readyTask.Wait(_readyTaskCancellationToken.Token);
                return readyTask.Result;
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Ready canceled.");
                throw new IOException("Canceled");
            }
            catch (Exception e)
            {
                Log.Warn("Failed to receive ready signal '" + e.Message + "'");
                throw;
            }
        }
        
        private void StartLiveAppConnection(EmpowerLiveApp liveApp)
        {
            lock(_connections)
                _connections.Add(liveApp);

            StartConnectionWorker(liveApp);
            
            Log.Info("UI has connected to service.");
        }

        private void StartConnectionWorker(EmpowerLiveApp liveApp)
        {
            liveApp.Ready();
            
            LongThread.Run(() =>
            {
                Log.Debug("UI connection has started");
                liveApp.WaitDisconnect();
                
                Log.Info("UI connection has disconnected.");
                // Teardown holds the same lock as CreateLiveApp and KillConnections, keeping the
                // list and the main-slot flag consistent with each other.
                lock (_connections)
                    TearDownLiveApp(liveApp);
            }, "Live App Connection");
        }

        private void TearDownLiveApp(EmpowerLiveApp liveApp)
        {
            // Non-main connections are removed from the list and disposed here.
            _connections.Remove(liveApp);
            if (!liveApp.IsMainConnection)
            {
                liveApp.Dispose();
                return;
            }
            
            Log.Debug("Removing main connection");
            // Freeing the slot lets the next incoming connection become the main one again.
            _mainConnectionAvailable = true;

            if (_quitOnConnectionLost)
            {
                Log.Info("Shutting down the service because the UI connection is lost.");
                liveApp.Shutdown();
            }

            liveApp.Dispose();
        }
    }
}
