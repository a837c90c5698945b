/*
 * Runs a login session for one Windows user in two steps and removes it on dispose. Run first
 * starts the service executable as the current user with the utility arguments and waits on that
 * process. StartClient then starts a pipe service listener keyed by the user's domain and name,
 * and launches the UI executable with the PLAP argument. Both steps run as tasks tied to one
 * cancellation source. Dispose cancels that source, then disposes the listener and terminates the
 * UI process that StartClient recorded.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Service;
using Shared.Debug;
using Stratus.WindowsClient.Plap.Factory;
using Windows.Shared.UserSessionInfo;
using Windows.Shared.Utils;

namespace Stratus.WindowsClient.Plap.Login
{
    public class UserLoginContext : IDisposable
    {
        private readonly PlapPipeServiceListenerFactory _serviceListenerFactory;
        private readonly string _uiPath;
        private readonly string _servicePath;
        private readonly WindowsUser _user;
        private IServiceListener _serviceListener;
        /// <summary>
        /// Shared by both Run steps. Once Dispose cancels it, a step that has not started yet is
        /// cancelled and its await throws, which Run logs and turns into false.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _clientCancellationToken;
        /// <summary>
        /// Null until StartClient launches the UI; Dispose terminates only the process recorded
        /// here.
        /// </summary>
        private ProcessExtensions.ProcessInformation? _process;

        /// <summary>
        /// Argument strings passed to StartProcessAsCurrentUser together with the UI and service
        /// executable paths.
        /// </summary>
        private const string UiParams = " --plap";
        private const string ServiceParams = " utility -w";
        
        public UserLoginContext(PlapPipeServiceListenerFactory serviceListenerFactory, string uiPath, string servicePath, WindowsUser user)
        {
            _serviceListenerFactory = serviceListenerFactory;
            _uiPath = uiPath;
            _servicePath = servicePath;
            _user = user;
            _clientCancellationToken = new System.Threading.CancellationTokenSource();
        }
        
        public void Dispose()
        {
            _clientCancellationToken.Cancel();
            
            // Each teardown step has its own try, so a listener that throws on dispose still lets
            // the UI process be terminated; failures are only traced.
            try
            {
                _serviceListener?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Trace("Service listener threw error '"+ex.Message+"'");
            }
            
            try
            {
                TerminateProcess(_process);
            }
            catch (Exception e)
            {
                Log.Trace("Failed to terminate process '"+e.Message+"'");
            }
        }

        

        private void TerminateProcess(ProcessExtensions.ProcessInformation? processHandle)
        {
            // Nothing to terminate when no UI process was recorded, for example when Dispose runs
            // before StartClient.
            if (!_process.HasValue) return;
            
            Log.Info("Terminating EvsaTix process");
            ProcessExtensions.TerminateProcess(processHandle.Value);
        }
        
        /// <summary>
        /// Runs the two steps in order on task-pool tasks. It returns false when either step
        /// throws, including cancellation by Dispose, or when StartClient reports failure.
        /// </summary>
        public async Task<bool> Run()
        {
            try
            {
                await Task.Factory.StartNew(WaitForWindows, _clientCancellationToken.Token);
            }
            catch (Exception e)
            {
                Log.Error("Error occured when waiting for tray '"+e.Message+"'");
                return false;
            }

            try
            {
                if (!await Task.Factory.StartNew(StartClient, _clientCancellationToken.Token))
                    return false;
            }
            catch (Exception e)
            {
                Log.Error("Error occured when starting client process '"+e.Message+"'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// When plap is at it's worst, we can be waiting a long time for shell windows to emerge.
        /// Maybe there's other solutions to this...
        ///
        /// Because of this we need to block the client if we don't find the shell windows window.
        /// </summary>
        private bool WaitForWindows()
        {
            try
            {
                // Fire up a process using service in order to receive a correct user desktop handler.
                Log.Info($"Waiting for Windows to boot '{_servicePath}'");
                
                // Blocks this task on the started service process, with 60000 passed to
                // WaitForProcess, so the UI launch waits behind it.
                ProcessExtensions.WaitForProcess(
                    ProcessExtensions.StartProcessAsCurrentUser(_servicePath, ServiceParams,
                        null, false /* createsWindow */), 60000);
            }
            catch (Exception e)
            {
                Log.Error("Waiting for Windows failed with '"+e.Message+"'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Start a ipc communication service and launch the EvsaTix UI process.
        /// </summary>
        private bool StartClient()
        {
            // Disposes any earlier listener before replacing it, so calling StartClient again does
            // not leave two listeners running.
            _serviceListener?.Dispose();
            _serviceListener = _serviceListenerFactory.CreateServiceListener(CreateUserId(_user));
            // The listener is started before the UI process is launched, so it is already running
            // when the UI comes up.
            _serviceListener.Start();

            Log.Info("Start new Ui process using path '"+_uiPath + "' for '"+_user.Name+"'");
            
            try
            {
                _process = ProcessExtensions.StartProcessAsCurrentUser(_uiPath, UiParams, null, true);
                // A null handle counts as failure; the listener started above keeps running until
                // Dispose.
                if (!_process.HasValue)
                {
                    Log.Error("Invalid process handle returned when starting UI for PLAP");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not start process '"+e.Message+"'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins domain and name with a backslash, so Domain CORP and Name alice give CORP\alice.
        /// </summary>
        private static string CreateUserId(WindowsUser user)
        {
            return user.Domain + "\\" + user.Name;
        }
    }
}
