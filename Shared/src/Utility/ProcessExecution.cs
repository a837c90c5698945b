/*
 * Starts external processes. OpenUrl hands a link to the desktop opener. RunProcessAndGetOutput
 * runs a command hidden, collects stdout and stderr asynchronously, and waits up to a timeout. It
 * returns the trimmed stdout, or null after killing a process that runs too long.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Utility
{
    public static class ProcessExecution
    {
        public static void OpenUrl(string url)
        {
            try
            {
                // Mono's shell execute cannot open links; elsewhere than Windows the desktop's
                // opener is started with it.
                var openWithDesktop = Environment.OSVersion.Platform != PlatformID.Win32NT;
                // xdg-open is used on every platform other than Win32NT. On Windows,
                // UseShellExecute opens the URL with its associated program.
                Process.Start(openWithDesktop ? new ProcessStartInfo("xdg-open", url) : new ProcessStartInfo {FileName = url, UseShellExecute = true});
            }
            catch (Win32Exception e)
            {
                Log.Error("Something went wrong when launching URL '" + url + "' with message '" + e.Message + "'");
                // The failure is logged with detail, but the caller gets only a display message.
                throw new ErrorMessageException(DisplayMessages.ProcessFailedToStart);
            }
        }

        public static string RunProcessAndGetOutput(string path, string args, ProcessStartInfo processInfo = null,
            int timeout = 5000, Action beforeStart = null, Action afterStart = null)
        {
            if (processInfo == null)
            {
                processInfo = new ProcessStartInfo(path, args);
            }

            // These settings override whatever a caller-provided ProcessStartInfo had, because
            // redirection needs UseShellExecute false.
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            var stdout = new StringBuilder();
            var stderr = new StringBuilder();

            var process = new Process
                          {
                              StartInfo = processInfo
                          };
            // At end of stream e.Data is null, and AppendLine then adds only an empty line, which
            // the Trim later removes.
            process.OutputDataReceived += (sender, e) => { stdout.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { stderr.AppendLine(e.Data); };

            try
            {
                beforeStart?.Invoke();

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            finally
            {
                // afterStart runs even when beforeStart or Start throws, so paired setup/teardown
                // actions stay balanced.
                afterStart?.Invoke();
            }

            var exitEvent = new ManualResetEvent(false);
            // WaitForExit runs on a separate thread so the caller can stop waiting after the
            // timeout while the process keeps running.
            new System.Threading.Thread(() =>
                       {
                           process.WaitForExit();
                           exitEvent.Set();
                       }).Start();

            // The timeout is in milliseconds; with the default 5000 the caller waits at most five
            // seconds.
            if (exitEvent.WaitOne(timeout))
            {
                // Only stdout is returned; stderr is only written to the log.
                var returnValue = stdout.ToString().Trim(); // stdout only

                Log.Info($"'{path} {args}' finished with return code {process.ExitCode}. " +
                         "stdout: \"" + returnValue.Replace(Environment.NewLine, "\\n").Trim() + "\", " +
                         "stderr: \"" + stderr.ToString().Trim() + "\"");

                return returnValue;
            }
            else
            {
                Log.Warn($"Process '{path} {args}' took longer than the timeout of {timeout} milliseconds. Killing it.");

                process.Kill();

                // Null tells the caller that the process timed out, as opposed to an empty string
                // for no output.
                return null;
            }
        }
    }
}
