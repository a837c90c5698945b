/*
 * Downloads one file at a time from a URL into a fixed destination directory with WebClient. It
 * reports the saved path through OnDownloadCompleted or the exception through OnDownloadErrored.
 * Download checks and sets the busy flag, prepares the directory and starts the transfer;
 * DownloadProgressChanged can cancel oversized transfers; HandleFileCompleted deletes failed
 * output, raises one of the events and clears the flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Shared.Debug;
using Log = Shared.Debug.Log;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public delegate void FileDownloadCompleted(string filePath);

    public delegate void FileDownloadErrored(Exception exception);

    public class FileDownloader
    {
        private readonly string _downloadDestinationPath;
        private bool _downloading;
        /// <summary>
        /// When true, a failed download also removes the destination directory. That
        /// Directory.Delete is non-recursive, so it fails if other files remain, and the failure is
        /// only logged.
        /// </summary>
        protected bool UsesTemporaryDirs = false;

        public event FileDownloadCompleted OnDownloadCompleted;
        public event FileDownloadErrored OnDownloadErrored;

        public FileDownloader(string downloadDestinationPath)
        {
            _downloadDestinationPath = downloadDestinationPath;
        }

        /// <summary>
        /// Hook called only when Download has just created the destination directory.
        /// </summary>
        public virtual void SetFolderPermission(string path)
        {
        }

        protected virtual void DownloadFile(string url, string filePath)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted += (sender, e) => HandleFileCompleted(sender, e, filePath);
                client.DownloadProgressChanged += DownloadProgressChanged;
                client.DownloadFileAsync(new Uri(url), filePath);
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var client = (WebClient)sender;

            // TotalBytesToReceive is -1 when the server sends no length, so such downloads are
            // never aborted here. A cancel ends in HandleFileCompleted with Cancelled set and
            // Error null.
            if (e.TotalBytesToReceive > 150_000_000)
            {
                Log.Warn("Update file too large, aborting.");
                client.CancelAsync();
            }
        }

        public void Download(string url)
        {
            // A second call while busy is dropped, and the url is not stored anywhere.
            if (_downloading)
            {
                Log.Warn("New url is queued while download in progress.");
                return;
            }

            _downloading = true;

            var filePath = _downloadDestinationPath;
            var downloadDestinationDir = new DirectoryInfo(filePath);
            if (!downloadDestinationDir.Exists)
            {
                downloadDestinationDir.Create();
                SetFolderPermission(downloadDestinationDir.FullName);
            }
            // LocalPath drops the query string, so a URL whose path ends in /pkg/setup.msi
            // followed by ?v=2 is saved as setup.msi in the destination directory.
            string uri = new Uri(url).LocalPath;
            filePath = Path.Combine(filePath, Path.GetFileName(uri));

            Log.Info($"Starting downloading package to '{filePath}' from '{url}'.");
            DownloadFile(url, filePath);
        }

        protected void HandleFileCompleted(object sender, AsyncCompletedEventArgs e, string filePath)
        {
            if (e.Error != null || e.Cancelled)
            {
                Log.Error("Error during downloading file. " + e.Error?.Message);

                if (e.Error?.InnerException != null && e.Error != e.Error.InnerException)
                {
                    Log.Warn("Failure detail: " + e.Error.InnerException.Message);
                }

                try
                {
                    File.Delete(filePath);
                    if (UsesTemporaryDirs)
                    {
                        Directory.Delete(_downloadDestinationPath);
                    }
                }
                catch (Exception exc)
                {
                    Log.Warn($"Failed to delete failed download in {filePath}. {exc.Message}");
                }

                // For a cancelled download, the event carries a null exception.
                OnDownloadErrored?.Invoke(e.Error);
            }
            else
            {
                Log.Info($"Download completed, file is in '{filePath}'");
                OnDownloadCompleted?.Invoke(filePath);
            }

            // The flag is cleared only after the events fire, so a handler that calls Download
            // from inside the event is rejected as busy.
            _downloading = false;
        }
    }
}
