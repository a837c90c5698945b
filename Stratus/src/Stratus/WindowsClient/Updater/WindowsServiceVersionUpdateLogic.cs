/*
 * Shared flow for service-side self-updates. TriggerVersionUpdate asks the subclass whether an
 * update may start, then downloads the installer into the temp folder. The download-complete event
 * runs StartUpdating, which checks the file's certificate, runs the installer with the subclass's
 * arguments and checks its exit code. Every failure along the way calls OnUpdateError, and success
 * calls OnUpdateSuccessfullyFinished; subclasses use these to reopen or lock their own gates.
 */
using System.Diagnostics;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Windows.Shared.Updater;
using System;
using System.IO;

namespace Stratus.WindowsClient.Updater
{
    public abstract class WindowsServiceVersionUpdateLogic : IVersionUpdateLogic
    {
        private readonly string _installerArgs;

        private readonly FileDownloader _fileDownloader;

        /// <summary>
        /// Path of the last completed download, reused by the public StartUpdating.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Kept only for the download error log.
        /// </summary>
        private string _downloadUrl;

        protected abstract bool CanTriggerUpdate();

        protected abstract void OnUpdateError();

        protected abstract void OnUpdateSuccessfullyFinished();

        protected WindowsServiceVersionUpdateLogic(string installerArgs)
        {
            _installerArgs = installerArgs;

            _fileDownloader = new FileDownloader(Path.GetTempPath()); 
            // Subscribed once here, so every later download reports back through these handlers.
            _fileDownloader.OnDownloadCompleted += OnDownloadComplete;
            _fileDownloader.OnDownloadErrored += OnDownloadError;
        }

        private void OnDownloadComplete(string filePath)
        {
            _filePath = filePath;
            StartUpdating(filePath);
        }

        private void OnDownloadError(Exception exception)
        {
            // Covers download failures. The subclass still gets OnUpdateError, so its gate can
            // reopen.
            Log.Error("Client update download error: $" + _downloadUrl +" , $" + exception.Message);
            Log.Debug(exception.ToString());
            OnUpdateError();
        }


        public bool TriggerVersionUpdate(string url)
        {
            if (!CanTriggerUpdate())
            {
                Log.Warn("Could not trigger update");
                return false;
            }

            // A true return means the download was requested, not that the update succeeded. The
            // install result comes through the download handlers, not this return value.
            _fileDownloader.Download(url);
            _downloadUrl = url;
            return true;
        }


        public bool HasPendingVersionUpdate()
        {
            // Always false for the service-side logic.
            return false;
        }

        public bool StartUpdating()
        {
            // Re-runs the install with the last downloaded file. With no prior download the path
            // is null, and the empty-path check fails.
            return StartUpdating(_filePath);
        }

        private  bool StartUpdating(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Log.Error("Update failed, filepath is missing");
                OnUpdateError();
                return false; 
            }

            // The certificate check comes before execution, so an unverified file is never run.
            if (!Verification.VerifyCert(filePath))
            {
                Log.Error("Could not verify certificate to run auto-update");
                OnUpdateError();
                return false;
            }

            Log.Info("Run headless installer");

            if (!InstallerUtils.RunInstaller(filePath, out var exitCode, _installerArgs))
            {
                OnUpdateError();
                return false;
            }

            if (!InstallerUtils.VerifyExitCode(exitCode))
            {
                Log.Error($"Installer failed with exit code: {exitCode}");
                OnUpdateError();
                return false;
            }

            OnUpdateSuccessfullyFinished();
            return true;
        }
    }
}
