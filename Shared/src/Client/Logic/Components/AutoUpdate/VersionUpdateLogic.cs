/*
 * Drives the client self-update flow. TriggerVersionUpdate starts a FileDownloader; the completion
 * handler verifies the file, marks an update as pending in settings and posts an "informed"
 * NewClientUpdateAction to the action center. User input on that action calls
 * ConfirmVersionUpdate, which switches it to "confirmed" and runs StartUpdating after a two-second
 * timer. Only one action is tracked in _action, and each new one first silently removes the
 * previous one.
 */
using System;
using System.IO;
using System.Timers;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Log = Shared.Debug.Log;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public abstract class VersionUpdateLogic : IVersionUpdateLogic
    {
        protected readonly ISettingsManager SettingsManager;
        private readonly IActionCenterProvider _actionCenter;
        protected readonly string InstallerDownloadTempPath;
        private readonly FileDownloader _fileDownloader;
        private string _downloadUrl;
        private Timer _countDownInstallTimer = null;
        private NewClientUpdateAction _action;

        /// <summary>
        /// Downloads into the same temp path that it stores as InstallerDownloadTempPath.
        /// </summary>
        protected VersionUpdateLogic(ISettingsManager settingsManager, IActionCenterProvider actionCenter,
            string installerDownloadTempPath) : this(settingsManager, actionCenter, installerDownloadTempPath, new FileDownloader(installerDownloadTempPath))
        {
        }

        protected VersionUpdateLogic(ISettingsManager settingsManager, IActionCenterProvider actionCenter,
            string installerDownloadTempPath, FileDownloader fileDownloader)
        {
            InstallerDownloadTempPath = installerDownloadTempPath;
            SettingsManager = settingsManager;
            _actionCenter = actionCenter;
            _fileDownloader = fileDownloader;
            // The handlers are subscribed once here, so every download by this downloader reaches
            // them, including downloads started through other callers.
            _fileDownloader.OnDownloadCompleted += HandleOnDownloadCompleted;
            _fileDownloader.OnDownloadErrored += HandleOnDownloadErrored;
        }

        public bool TriggerVersionUpdate(string url)
        {
            // The hook's result is not checked: the download starts and true is returned
            // regardless.
            OnTriggerUpdate(url);
            _fileDownloader.Download(url);
            _downloadUrl = url;
            return true;
        }

        private void RemoveOldActionIfExists()
        {
            if (_action == null) return;
            RemoveRequest(_action, true);
        }

        private void HandleOnDownloadCompleted(string filePath)
        {
            // When verification fails, the file is deleted and neither the pending flag nor an
            // action is set. Only DirectoryNotFoundException is swallowed, so other delete errors
            // propagate out of this handler.
            if (!VerifyInstaller(filePath))
            {
                Log.Warn("Installer was downloaded but not verified");
                try
                {
                    File.Delete(filePath);
                }
                catch (DirectoryNotFoundException)
                {
                    // if the directory doesnt exist, we do not care
                }

                return;
            }

            OnDownloadComplete(filePath);
            // Set before the action is posted, so HasPendingVersionUpdate reports true even if the
            // user never answers.
            SettingsManager.HasPendingVersionUpdate = true;

            var action = new NewClientUpdateAction
            {
                UpdateState = "informed"
            };

            RemoveOldActionIfExists();
            _action = action;

            // Cancelling removes the action captured by this lambda, not whatever _action holds
            // later.
            action.OnCancel += () =>
            {
                RemoveRequest(action);
            };

            action.OnUserInput += ConfirmVersionUpdate;

            RequestNewInput(action);
        }

        protected virtual bool OnTriggerUpdate(string url)
        {
            return true;
        }

        protected virtual void OnDownloadComplete(string filePath)
        {
        }

        protected virtual bool VerifyInstaller(string filePath)
        {
            return true;
        }

        private void HandleOnDownloadErrored(Exception exception)
        {
        }

        private void ClearAction()
        {
            if (_action != null)
            {
                RemoveRequest(_action);
            }

            _countDownInstallTimer?.Stop();
        }

        private void InformVersionUpdate(ErrorMessage errorMessage = null)
        {
            // ClearAction stops a countdown that has not fired yet, so an error shown after
            // confirmation prevents the pending StartUpdating call.
            ClearAction();
            var action = new NewClientUpdateAction
            {
                UpdateState = "informed",
                ErrorMessage = errorMessage
            };

            RemoveOldActionIfExists();
            _action = action;

            action.OnCancel += () =>
            {
                RemoveRequest(action);
            };

            action.OnUserInput += ConfirmVersionUpdate;

            RequestNewInput(action);
        }

        public void ConfirmVersionUpdate()
        {
            // Requires _action to be set already, either by a completed download or by
            // InformVersionUpdate.
            _action.UpdateState = "confirmed";
            RequestNewInput(_action);

            // A one-shot timer (AutoReset false) calls StartUpdating once, 2000 ms later, on a
            // thread-pool thread because no SynchronizingObject is set.
            _countDownInstallTimer = new Timer
            {
                Interval = 2000
            };
            _countDownInstallTimer.Elapsed += (s, e) => { StartUpdating(); };
            _countDownInstallTimer.AutoReset = false;
            _countDownInstallTimer.Enabled = true;
        }

        public bool HasPendingVersionUpdate()
        {
            return SettingsManager.HasPendingVersionUpdate;
        }

        private void RequestNewInput(IAction action)
        {
            _actionCenter.RequestNewInput(action);
        }

        private void RemoveRequest(IAction action, bool silent = false)
        {
            _actionCenter.RemoveRequest(action, silent);
        }

        /// <summary>
        /// Reports a failure by posting a new "informed" action carrying the message. The user can
        /// confirm that action again, which restarts the countdown to StartUpdating.
        /// </summary>
        protected void ShowError(ErrorMessage errorMessage)
        {
            InformVersionUpdate(errorMessage);
        }

        public abstract bool StartUpdating();
    }
}
