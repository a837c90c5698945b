/*
 * Drives sign-in without a UI: it listens to ActionCenter for pending consumer actions and
 * connection-status changes, answers login actions from the stored configuration, and reports
 * status and errors for status requests. When a login action has errors, they are kept in
 * _lastErrors, the handler waits on _timeout, then submits the login again. SetConfigRenewed and
 * Dispose cancel that wait, and any non-idle status clears errors and resets it.
 * _newConfigReceived marks a new config being applied; meanwhile an idle status reads "Waiting to
 * apply new config" and no errors are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Service.Exceptions;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    public class ServiceUiHandler : IServiceConfigHandler, IDisposable
    {
        private readonly ActionCenter _actionCenter;
        private readonly IConfiguratorManager _configurationManager;
        private readonly IPlatformTools _platformTools;
        private readonly BlockingTimeout _timeout = new BlockingTimeout(16000);

        private List<string> _lastErrors;
        private bool _newConfigReceived;
        /// <summary>
        /// Set by Dispose and checked before and after the wait, so a disposed handler stops
        /// answering login actions.
        /// </summary>
        private bool _stopRunning;

        public ServiceUiHandler(ActionCenter actionCenter, IConfiguratorManager configurationManager, IPlatformTools platformTools)
        {
            _actionCenter = actionCenter;
            _configurationManager = configurationManager;
            _platformTools = platformTools;

            // From construction on, pending-action and status changes raised by ActionCenter drive
            // the login handling below.
            _actionCenter.OnPendingConsumerActionsUpdated += ConsumerActionsUpdated;
            _actionCenter.OnConnectionStatus += ConnectionStatusUpdated;
        }

        public void Dispose()
        {
            // The flag is set before cancelling, so a handler woken by the cancellation sees it
            // and returns without submitting again.
            _stopRunning = true;
            _timeout.Cancel();
        }

        #region Interface methods

        public void SetConfigRenewed()
        {
            Log.Info("New config received.");
            _newConfigReceived = true;
            _actionCenter.ClearProfile();
            // The error callback records the setup failure and clears the flag, so GetLastErrors
            // reports it instead of hiding it.
            _actionCenter.SetupLogic.RetrieveSetup(e => { _lastErrors = new List<string> {e.Message}; _newConfigReceived = false; });
            // Cancel comes after the flag and the setup request, so a login handler waiting in
            // _timeout.Timeout() moves on to submitting against the renewed config.
            _timeout.Cancel();
        }

        public void Reload()
        {
            Log.Info("Reloading configuration.");
            _configurationManager.ReloadConfiguration();
            SetConfigRenewed();
        }

        public string GetConnectionStatus()
        {
            // Idle is checked before ShouldIBeRunning, so an idle handler never reports that
            // another connection is active.
            if (_actionCenter.ConnectionStatus == ConnectionStatus.Idle)
            {
                return _newConfigReceived ? "Waiting to apply new config" : "Signing in";
            }

            if (!_platformTools.ShouldIBeRunning)
            {
                return "Another connection is currently active";
            }

            return GetConnectionStatusString(_actionCenter.ConnectionStatus);
        }

        private static string GetConnectionStatusString(ConnectionStatus status)
        {
            switch (status)
            {
                case ConnectionStatus.PartiallyConnected:
                    return "Connected to some gateways but not all.";
                case ConnectionStatus.NoneConnected:
                    return "Connected to 0 gateways.";
                default:
                    return status.ToString();
            }
        }

        public void RequestLogout()
        {
            if (_actionCenter.ConnectionStatus == ConnectionStatus.Idle || _actionCenter.ConnectionStatus == ConnectionStatus.Disconnecting) return;

            _actionCenter.Logout(null, false);
        }

        public List<string> GetLastErrors()
        {
            // Null while a new config is pending, which hides errors from the previous attempt;
            // StatusContract then omits errors.
            return _newConfigReceived ? null : _lastErrors;
        }

        private void ConsumerActionsUpdated()
        {
            var actions = _actionCenter.GetPendingConsumerActions();
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // Only the first pending action is examined, and any type other than a login action is
            // ignored.
            if (actions.First() is ILoginAction loginAction)
            {
                HandleLoginAction(loginAction);
            }
        }

        private void ConnectionStatusUpdated(ConnectionStatus status)
        {
            // Idle is ignored; any other status means the connection moved on, so stale errors and
            // the pending flag are dropped and the timer is reset.
            if (status == ConnectionStatus.Idle)
            {
                return;
            }
            Log.Debug("Reset");
            _lastErrors = null;
            _newConfigReceived = false;
            _timeout.Reset();
        }

        private void HandleLoginAction(ILoginAction loginAction)
        {
            // An action already authenticating needs no answer, and a disposed handler must not
            // answer.
            if (loginAction.Authenticating || _stopRunning)
            {
                Log.Debug("Nothing to do");
                return;
            }

            var errors = GetErrors(loginAction);
            var errorExists = errors != null && errors.Count > 0;

            try
            {
                // With no errors, the login is answered from the stored configuration and the
                // method returns without waiting.
                if (!errorExists)
                {
                    loginAction.ServiceResponse(_configurationManager);
                    return;
                }
            }
            catch (ProviderNotSupportedException e)
            {
                // A provider that ServiceResponse rejects becomes the single reported error, and
                // the method falls through to the wait like any other error.
                Log.Warn(e.Message);
                errors = new List<string> {e.Message};
            }
            
            _lastErrors = errors;

            try
            {
                // The flag is cleared before waiting, so GetLastErrors exposes these errors for
                // the whole wait.
                _newConfigReceived = false;
                _timeout.Timeout();
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Timeout was cancelled");
                // A cancellation from Dispose ends here; one from SetConfigRenewed falls through
                // to the submit below.
                if (_stopRunning)
                {
                    return;
                }
            }

            // Reached whether the wait ran out or a new config cancelled it.
            loginAction.SubmitWithLinks(false, true);
        }

        private static List<string> GetErrors(ILoginAction loginAction)
        {
            // Keeps only entries that ErrorMessage.HasError accepts and returns their messages;
            // returns null when the action gives no list, which the caller treats as no errors.
            var errors = loginAction.GetErrorMessages(); 
            return errors?.Where(ErrorMessage.HasError).Select(error => error.Message).ToList();
        }

        #endregion
    }
}
