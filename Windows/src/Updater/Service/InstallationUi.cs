/*
 * Drives the installer window, a separate process that shows progress and asks the user whether to
 * retry. Start launches the UI executable named in the registry as the logged-on user with the
 * --updater argument, then connects a JSON-RPC worker over a named pipe. Show sends a one-way
 * notification, ShowErrorAndGetInput waits for a bool reply, and Dispose sends exit before ending
 * the process. Start must succeed before the send methods are used, since each throws IOException
 * when no worker exists.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Debug;
using Shared.Communication.JsonRpc.Interfaces;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;
using Windows.Shared.Utils;

namespace Windows.Updater.Service
{
    public class InstallationUi : IDisposable
    {
        private const string UiParams = " --updater";
        private const string PipeName = "evsatix.updater.ui";
        private const int UiConnectionTimeout = 10;
        private const int ExitTimeout = 5;

        
        private readonly PipeClientFactory _clientPipeFactory;
        /// <summary>
        /// Set only when the pipe connection and the worker both start; while it is null every send
        /// throws IOException.
        /// </summary>
        private JsonRpcWorker _jsonrRpcWorker;
        /// <summary>
        /// Handle of the launched UI process; Dispose waits on it and then clears it.
        /// </summary>
        private ProcessExtensions.ProcessInformation? _process;

        public InstallationUi()
        {
            _clientPipeFactory = new PipeClientFactory(PipeName, UiConnectionTimeout);
        }

        public void Dispose()
        {
            Log.Debug("Dispose installer UI");
            try
            {
                // Exit throws IOException when Start never connected; that case is logged and the
                // process is still waited on below.
                Exit();
            }
            catch (System.IO.IOException e)
            {
                Log.Warn(e.Message);
            }

            try
            {
                // If the window has not closed within ExitTimeout after the exit notification, it
                // is terminated; any error here, including a missing process, is only logged.
                if (_process.GetProcess().WaitForExit(ExitTimeout) == false)
                {
                    Log.Debug("Terminate installer UI");
                    _process.TerminateProcess();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e.Message);
            }

            _process = null;
        }

        public bool Start()
        {
            var assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (assemblyPath == null)
            {
                Log.Error("Could not get assembly path for updater ui");
                return false;
            }

            var updaterPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryApplicationUiExecutable, RegistryView.Default);
            var workingDirectory = System.IO.Path.GetDirectoryName(updaterPath);
            _process = ProcessExtensions.StartProcessAsCurrentUser(updaterPath, UiParams, workingDirectory);

            if (_process == null)
            {
                Log.Error("Ui process handle is invalid");
                return false;
            }

            Log.Debug("Starting client connection");
            // A pipe failure here makes Start return false; the caller's Dispose then ends the
            // window process.
            StartClientConnection();
            if (_jsonrRpcWorker == null)
            {
                Log.Error("Ui pipe connection could not be established");
                return false;
            }
            return true;
        }

        private void StartClientConnection()
        {
            try
            {
                ITextMessageCommunication clientPipe = _clientPipeFactory.Create();
                // The pipe gets UiConnectionTimeout to connect; any failure in Create or Start
                // leaves the worker null, which Start then reports as failure.
                _jsonrRpcWorker = new JsonRpcWorker(new NullJsonRpcService(), clientPipe, "evsatix.updater.ui_jsonrpc");
                _jsonrRpcWorker.Start();
            }
            catch (Exception e)
            {
                Log.Warn("Could not start installation UI pipe connection due to " + e.Message);
                _jsonrRpcWorker = null;
            }
        }

        public void Show()
        {
            SendRpcNotification("show");
        }

        public bool ShowErrorAndGetInput()
        {
            // Blocks until the UI answers; Installer treats true as retry and false as cancel.
            return SendRpcCommand("error_with_input");
        }
        
        private void Exit()
        {
            SendRpcNotification("exit");
        }
   
        private void SendRpcNotification(string api)
        {
            Log.Debug("Sending client ui command " + api);
            // The field is read once so the null check and the call use the same worker.
            var textPipe = _jsonrRpcWorker;
            if (textPipe == null)
            {
                throw new System.IO.IOException("Could not send command, connection doesn't exist");
            }
            
            // A JSON-RPC notification has no reply, so nothing comes back to the caller.
            textPipe.Notification(api);
        }
              
        private bool SendRpcCommand(string api)
        {
            Log.Debug("Sending client ui command " + api);
            var textPipe = _jsonrRpcWorker;
            if (textPipe == null)
            {
                throw new System.IO.IOException("Could not send command, connection doesn't exist");
            }
            
            return textPipe.RequestWithObject<bool>(api);
        }
    }
}
