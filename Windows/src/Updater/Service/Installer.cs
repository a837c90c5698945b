/*
 * Accepts an installer path, checks it, and runs it silently on a background thread while the
 * installer window shows progress. RunFromPath holds a lock while it checks the in-progress flag,
 * rejects network, missing and oversized files, copies the file to a fresh temp name, narrows its
 * permissions and verifies its certificate, then sets the flag. StartInstallation closes the
 * client, runs the copy with retries driven by the user, starts the bootloader in self mode on
 * success, and clears the flag. Only one installation runs at a time while the flag is set.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Shared.Debug;
using Shared.Utility.Thread;
using Stratus.WindowsClient.Updater;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;
using Windows.Shared.Updater;
using Windows.Shared.Utils;

namespace Windows.Updater.Service
{
    public class Installer : IDisposable
    {
        private readonly object _installationLock = new object();
        private const string BootloaderOptions = "self";
        /// <summary>
        /// 157286400 bytes is 150 × 1024 × 1024, the 150 MB limit named in the log message.
        /// </summary>
        private const long AllowedMaxFileSize = 157286400L;
        private bool _installationInProgress;
    
        public void Dispose()
        {
            _installationInProgress = false;
        }

        public bool RunFromPath(string path)
        {
            // A new GUID per call gives each request its own copy, so repeated or concurrent calls
            // never share a temp file.
            var tempInstallerPath = System.IO.Path.Combine(ProgramPaths.TempEvsaTixPath, Guid.NewGuid() + " installer.exe");

            Log.Info($"Installer file will be copied to {tempInstallerPath}");
            lock (_installationLock)
            {
                if (_installationInProgress)
                {
                    Log.Warn("An installation is already in progress");
                    return false;
                }

                // A path such as \\server\share\setup.exe parses as UNC and is refused here.
                if (new Uri(path).IsUnc)
                {
                    Log.Warn($"Installer in path {path} is on a network drive");
                    return false;
                }

                if (!File.Exists(path))
                {
                    Log.Warn($"Installer in path {path} doesn't exist");
                    return false;
                }

                var fileInfo = new FileInfo(path);
                if (fileInfo.Length > AllowedMaxFileSize)
                {
                    Log.Warn($"Installer in path {path} is bigger than 150 MB.");
                    return false;
                }

                if (!CopyFileToTemp(path, tempInstallerPath))
                {
                    return false;
                }

                // Permissions are narrowed before the certificate check, and the verified copy is
                // the exact file the installer thread runs later.
                if (!RestrictedPermissions(tempInstallerPath))
                {
                    return false;
                }

                if (!Verification.VerifyCert(tempInstallerPath))
                {
                    Log.Warn("Certificate could not be verified");
                    return false;
                }

                // The flag is set inside the lock but the thread starts after it, so a second
                // caller sees the flag and returns false at once.
                _installationInProgress = true;
            }

            LongThread.Run(() => { StartInstallation(tempInstallerPath); }, "installer_thread");

            return true;
        }

        private static bool CopyFileToTemp(string path, string newPath)
        {
            try
            {
                // A failure here is only logged; if the directory is still missing, the copy below
                // fails and returns false.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newPath));
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to create directory. {e.Message}");
            }

            try
            {
                File.Copy(path, newPath);

                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Copy failure. {e.Message}");
                return false;
            }
        }

        private static bool RestrictedPermissions(string filePath)
        {
            try
            {
                // File ACLs exist on Windows only; elsewhere only the owner keeps access to the copy.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    using (var chmod = System.Diagnostics.Process.Start("chmod", $"700 \"{filePath}\""))
                    {
                        chmod.WaitForExit();
                        // Success is chmod's exit code 0; the Windows ACL steps below are skipped.
                        return chmod.ExitCode == 0;
                    }
                }

                var fileInfo = new FileInfo(filePath);
                var security = fileInfo.GetAccessControl();

                //Remove all inherited user permissions on the file
                security.SetAccessRuleProtection(true, false);
                // After protection is set without copying inherited rules, the remaining explicit
                // rules are read and each removed, leaving an empty list before the single grant.
                var rules = security.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in rules)
                {
                    security.RemoveAccessRule(rule);
                }

                //Grant full control to the current user only
                security.AddAccessRule(new FileSystemAccessRule(
                    WindowsIdentity.GetCurrent().Name,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));
                fileInfo.SetAccessControl(security);

                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Permission failure. {e.Message}");
                return false;
            }
        }

        private void StartInstallation(string path)
        {
            Log.Info("Running verified installer");
            try
            {
                // Exceptions from the UI pipe or the installer end up here; either way the flag is
                // cleared below so later requests are accepted.
                if (InstallClient(path))
                {
                    SuccessfulInstallation();
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Failure during installation {e.Message} and reason {e.StackTrace}");
            }

            _installationInProgress = false;
        }

        private static bool InstallClient(string installerPath)
        {
            using (var installerUi = new InstallationUi())
            {
                CloseEvsaTix();
                
                Log.Debug("Starting installer UI");

                if (!installerUi.Start())
                {
                    Log.Warn("Could not start updater UI");
                    return false;
                }

                while (true)
                {
                    installerUi.Show();

                    // Each round shows the window, runs the installer with /S /X and succeeds only
                    // if it ran and VerifyExitCode accepts its code; otherwise the user's reply
                    // decides: true loops, false leaves.
                    if (InstallerUtils.RunInstaller(installerPath, out var exitCode, "/S /X") &&
                        InstallerUtils.VerifyExitCode(exitCode))
                    {
                        Log.Info("Client was successfully installed");
                        return true;
                    }

                    Log.Warn($"Installer failed with exit code {exitCode}");

                    if (installerUi.ShowErrorAndGetInput() == false)
                    {
                        break;
                    }

                    Log.Info("Retry installation");
                }
                
                Log.Info("User pressed cancel");
                
                // Leaving the using block disposes the UI, which sends exit and ends the window on
                // every path out of this method.
                return false;
            }
        }

        static private void CloseEvsaTix()
        {
            //Close service first, otherwise it would restart the client.
            ProcessUtils.CloseProcess("EvsaTix SDP Service", true, 3000);
            
            // Wait to give the client an opportunity to disconnect
            if (ProcessUtils.WaitForProcToExit("EvsaTix SDP", 3000) == false)
            {
                Log.Debug("EvsaTix SDP still running, kill process");
                // Reached when the client has not exited within the 3000 wait; it is then closed
                // the same way as the service.
                ProcessUtils.CloseProcess("EvsaTix SDP", true, 3000);
            }
        }

        private static void SuccessfulInstallation()
        {
            var bootloaderPath = RegistryManager.ReadRegValue(RegistryQueries.RegistryUpdaterBootloaderInstallLocationQuery, RegistryView.Default);
            Log.Info("Start update service upgrade process");
            Log.Debug($"Starting bootloader in path {bootloaderPath}");

            try
            {
                // The bootloader gets the self argument, the verb Program maps to
                // SelfUpdate.Update; a launch failure is only logged.
                System.Diagnostics.Process.Start(bootloaderPath, BootloaderOptions);
            }
            catch (Exception e)
            {
                Log.Warn($"Could not start bootloader in path {bootloaderPath} due to {e.Message}");
            }
        }
    }
}
