using CommandLine;
using CredentialManagement;
using Shared.Client.App;
using System;
using Shared.Debug;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Windows.Shared.Shell;
using System.Windows.Forms;
using Torlavio.Stratus.WindowsClient.Properties;
using Microsoft.Win32;
using Stratus.WindowsClient.Application;
using Stratus.WindowsClient.Application.Interfaces;
using Stratus.WindowsClient.Options;
using Stratus.WindowsClient.Proxy;
using Stratus.WindowsClient.Utility;
using WindowsShared.CommandLine;
using System.Linq;

namespace Stratus.WindowsClient {
    internal static class Program {
        /// <summary>
        ///     Main method.
        /// </summary>
        [STAThread]
        private static int Main(string[] args) {
#if PROXY
            // The proxy ("Lite") client is this program built with PROXY (StratusLite.csproj).
            return RunAsProxy(args);
#else
            return RunAsRegular(args);
#endif
        }

        /// <summary>
        ///     Method for running the client as a standard user.
        /// </summary>
        /// <param name="args">Arguments from the command line.</param>
        private static int RunAsRegular(IEnumerable<string> args) {
            // The lambdas follow the order of the type arguments, and the first type applies when
            // no verb is given. Both Plap option types start the same application, and a parse
            // error returns -1.
            return WindowsCommandLineParser
                  .Parse<ClientOptions, PlapOptions, PlapBackwardCompatibilityOptions, HeadlessOptions, UtilityOptions>(
                      args, Console.Out)
                  .MapResultWithFirstIfNoVerb(opts => RunShared(new WindowsApplication(opts), "Running as normal application.", opts),
                                              opts => RunShared(new PlapApplication(), "Running as Windows SSO service.", opts),
                                              opts => RunShared(new PlapApplication(), "Running as Windows SSO service.", opts),
                                              opts => RunShared(new HeadlessApplication(), "Running as Headless service.", opts),
                                              opts => UtilityProgram(new WindowsApplication(), "Running as utility application.", opts),
                                              _ => -1);
        }

        /// <summary>
        ///     Method for running the client as a proxy.
        /// </summary>
        /// <param name="args">Arguments from the command line.</param>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        private static int RunAsProxy(IEnumerable<string> args) {
            WindowsProxyAutoConfig.SaveCurrentInternetConfiguration();

            return WindowsCommandLineParser
                  .Parse<ProxyOptions, UtilityOptions>(args, Console.Out)
                  .MapResultWithFirstIfNoVerb(opts => RunShared(new ProxyApplication(opts), "Running as proxy application.", opts),
                                              opts => UtilityProgram(new WindowsApplication(), "Running as utility application.", opts),
                                              _ => -1);
        }

        private static int RunShared(IWindowsApplication application, string startString, WindowsOptions options) {
            // Logging is set up first so that every later step is logged.
            application.SetupLog(options.GetParsedLogLevel());
            Log.Info(startString);

            // Get the device details if available and log as info
            try {
                // The OS version is read from the kernel32.dll file version. It is only
                // informational, so any failure is ignored.
                var kernel32 = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Environment.SystemDirectory + "\\kernel32.dll");
                Log.Info("OSVersion: Windows " + kernel32.ProductMajorPart + "."
                                               + kernel32.ProductMinorPart + "."
                                               + kernel32.ProductBuildPart + "."
                                               + kernel32.ProductPrivatePart);
            } catch {
            }

            // The flag is read once so that pre- and post-migration stay paired even if the
            // migration changes it.
            var hasUpgradeRequired = application.UpgradeRequired();
            try {
                if (hasUpgradeRequired) {
                    application.PreMigration();
                }

                // Pre-migration must finish before the configuration is loaded so that moved
                // settings files are picked up.
                var windowsConfig = application.CreateConfiguration();

                if (hasUpgradeRequired) {
                    application.PostMigration();
                }

                // A result of 99 means an update is available. The client then exits with 99 and
                // does not start.
                var checkVersionResult = App.EvaluateIfRelease(() => application.CheckUpdateAvailable(windowsConfig.VersionUpdateLogic) ? 99 : 0);

                if (checkVersionResult != 0) {
                    return checkVersionResult;
                }

                application.Start(windowsConfig);
            } catch (ApplicationException exception) {
                Log.Error(exception.Message);
            }

            return 0;
        }

        private static int UtilityProgram(IWindowsApplication baseApp, string startString, UtilityOptions options) {
            Console.WriteLine(startString);

            if (options.WaitForWindows) {
                Console.WriteLine("Waiting for Windows tray to load.");

                // Waits at most 60000 ms, which is 60 s. The result is 0 once the tray is found
                // and -1 on timeout.
                var result = WaitForShell.WaitForTrayLoaded(60000) ? 0 : -1;
                Console.WriteLine($"Windows tray found res '{result}'.");

                return result;
            }

            if (!string.IsNullOrEmpty(options.OpenProcess)) {
                // Shell execute lets the value be a document or link opened by its associated
                // handler. Mono's cannot open links: off Windows they go to the desktop's opener.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT && !File.Exists(options.OpenProcess))
                    Shared.Utility.ProcessExecution.OpenUrl(options.OpenProcess);
                else
                    Process.Start(new ProcessStartInfo { FileName = options.OpenProcess, UseShellExecute = true });

                return 0;
            }

            if (!string.IsNullOrEmpty(options.Rdp)) {
                var rdpResult = StartRdp(options.Rdp);
                // The console pauses only on failure so the error stays readable. The ssh path
                // always pauses.
                if (rdpResult != 0) {
                    Console.WriteLine("Press any key to exit...");
                    Console.ReadKey();
                }

                return rdpResult;
            }

            if (!string.IsNullOrEmpty(options.Ssh)) {
                var sshResult = StartSsh(options.Ssh);

                Console.WriteLine("Press any key to exit...");
                Console.ReadKey();

                return sshResult;
            }

            Console.WriteLine("No valid utility option found.");
            return -1;
        }

        private static int StartSsh(string uri) {
            // Under WOW64, "sysnative" lets a 32-bit process reach the 64-bit System32 folder.
            if (!File.Exists(Environment.GetEnvironmentVariable("systemroot") + @"\sysnative\openssh\ssh.exe")) {
                Console.WriteLine("ssh.exe is not installed");

                return -1;
            }

            //ssh://1.1.1.1:333
            if (uri.Length < 6) {
                Console.WriteLine("URI is too short");
                return -1;
            }

            var argIp = uri.Substring(6).Replace("/", "");

            Console.Write("Login As: ");
            var argUsername = Console.ReadLine();

            // Spaces, tabs, quotes and a leading '-' are rejected so that neither value can split
            // into extra ssh arguments or pose as an option.
            if (string.IsNullOrEmpty(argIp) || string.IsNullOrEmpty(argUsername)
                || (argUsername + argIp).IndexOfAny(new[] { ' ', '\t', '"' }) >= 0
                || argUsername.StartsWith("-") || argIp.StartsWith("-")) {
                Console.WriteLine("No valid parameters");

                return -1;
            }


            if (argIp.IndexOf(":") > 0) {
                var ipArray = argIp.Split(':');
                argIp = ipArray[0] + " -p " + ipArray[1];
            }

            try {
                var processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = Environment.GetEnvironmentVariable("systemroot") +
                                            @"\sysnative\openssh\ssh.exe";

                // Without shell execute, ssh runs in this console, and WaitForExit blocks until
                // the session ends.
                processStartInfo.UseShellExecute = false;
                processStartInfo.Arguments = argUsername + "@" + argIp;
                processStartInfo.CreateNoWindow = false;

                using var sshProcess = Process.Start(processStartInfo);
                sshProcess?.WaitForExit();
            } catch (Exception e) {
                Console.WriteLine("Failed to create the process: " + e.Message);
                return -1;
            }

            return 0;
        }

        private static int StartRdp(string uri) {
            if (!File.Exists(Environment.GetEnvironmentVariable("systemroot") + @"\system32\mstsc.exe")) {
                Console.WriteLine("mstsc.exe is not installed");

                return -1;
            }

            //rdp://1.1.1.1:84;fullscreen;username=abc
            var args = RdpUriParser.Parser(uri);
            // An empty parser result means the link was rejected.
            if (string.IsNullOrEmpty(args)) {
                Console.WriteLine("No valid parameters");

                return -1;
            }

            Process.Start(new ProcessStartInfo
                          {
                              FileName = Environment.GetEnvironmentVariable("systemroot") + @"\system32\mstsc.exe",
                              UseShellExecute = true,
                              Arguments = args
                          });

            return 0;
        }
    }
}
