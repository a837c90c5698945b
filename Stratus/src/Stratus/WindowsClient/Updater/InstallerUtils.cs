/*
 * Starts an installer hidden, with its output redirected, waits for it to exit, and hands the exit
 * code back through an out parameter. VerifyExitCode then decides whether that code means success.
 * A true return only says the process ran to completion, not that the install worked.
 */
using System;
using System.Diagnostics;
using Shared.Debug;

namespace Stratus.WindowsClient.Updater
{
    public static class InstallerUtils
    {
        public static bool RunInstaller(string installerPath, out int exitCode, string arguments = "/S /X")
        {
            // exitCode stays -1 whenever the method returns false, whether the process failed to
            // start or an exception occurred.
            exitCode = -1;
            Log.Debug($"Running installer in path {installerPath} with arguments {arguments}");

            var installProcess = new Process
            {
                StartInfo = new ProcessStartInfo(installerPath)
                {
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                },
                EnableRaisingEvents = true
            };

            try
            {
                Log.Debug("Start installer process");
                // Empty handlers plus the asynchronous reads below drain both redirected streams,
                // so an installer that writes a lot cannot stall on a full pipe. The text itself
                // is discarded.
                installProcess.ErrorDataReceived += ((sender, e) => {});
                installProcess.OutputDataReceived += ((sender, e) => {});
    
                if (!installProcess.Start())
                {
                    Log.Warn("Installer process could not be started");
                    return false; 
                }

                installProcess.BeginOutputReadLine();
                installProcess.BeginErrorReadLine();

                Log.Debug("Waiting for installer process to end");
                // There is no timeout: this blocks until the installer exits.
                installProcess.WaitForExit();
                exitCode = installProcess.ExitCode;
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Failure during installation {e.Message} and reason {e.StackTrace}");
            }

            // Reached only after an exception. The installer may still be running, so it is killed
            // if it has not exited.
            Log.Info("Installer has ended");

            try
            {
                if (!installProcess.HasExited)
                {
                    installProcess.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // HasExited and Kill throw InvalidOperationException when no process is
                // associated, for example when Start itself threw.
                Log.Warn("Process has already quit");
            }
            
            installProcess.Dispose();
            return false;
        }

        public static bool VerifyExitCode(int exitCode)
        {
            // Only zero counts as success; any other code, including the -1 default, is a failure.
            return exitCode == 0;
        }
    }
}
