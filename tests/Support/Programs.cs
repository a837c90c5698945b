using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// Runs the built programs and stand-ins (out/) as the README starts them.
    /// </summary>
    public static class Programs
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Programs).Assembly.Location), "..", ".."));
        public static readonly string Out = Path.Combine(Root, "out");

        /// <param name="home">A home folder of its own: the program's user settings and secrets start empty.</param>
        /// <param name="input">The standard input is kept for the test to write to.</param>
        public static Process Start(string program, string arguments, StringBuilder output = null, string home = null, bool input = false)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = input, WorkingDirectory = Out
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["BROWSER"] = Path.Combine(Root, "stubs", "bin", "browser");
            if (home != null)
            {
                start.EnvironmentVariables["HOME"] = home;
                start.EnvironmentVariables.Remove("XDG_DATA_HOME");
                start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            }
            var process = Process.Start(start);
            DataReceivedEventHandler collect = (sender, line) =>
            {
                if (line.Data != null && output != null)
                {
                    lock (output)
                    {
                        output.AppendLine(line.Data);
                    }
                }
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static Process Mono(string exe, string arguments, StringBuilder output = null, string home = null, bool input = false)
        {
            return Start("mono", $"\"{Path.Combine(Out, exe)}\" {arguments}", output, home, input);
        }

        /// <summary>
        /// Starts the client program as a service under mono-service, in the given mode.
        /// </summary>
        public static Process StartService(string mode, string home, StringBuilder output)
        {
            return Start("mono-service", $"--debug -l:{Path.Combine(home, mode + ".lock")} -d:{Out} {Path.Combine(Out, "Stratus.exe")} {mode}", output, home);
        }

        /// <summary>
        /// Runs a program again (10 s at most) until it ends with 0, as a service takes a while to listen.
        /// </summary>
        public static (int ExitCode, string Output) RunUntilItSucceeds(string exe, string arguments, string home)
        {
            var result = Run(exe, arguments, home);
            for (var tries = 0; result.ExitCode != 0 && tries < 20; tries++)
            {
                Thread.Sleep(500);
                result = Run(exe, arguments, home);
            }
            return result;
        }

        public static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "stratus-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>
        /// One command-line argument, quoted as the runtime splits it.
        /// </summary>
        public static string Quote(string argument)
        {
            return "\"" + argument.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Runs a program to its end (2 minutes at most) and gives its exit code and output.
        /// </summary>
        public static (int ExitCode, string Output) Run(string exe, string arguments, string home = null)
        {
            var output = new StringBuilder();
            using (var process = Mono(exe, arguments, output, home))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                }
                process.WaitForExit();
                return (process.ExitCode, output.ToString());
            }
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit(10000);
        }

        public static bool WaitFor(StringBuilder output, string text, int timeoutMs = 30000)
        {
            for (var waited = 0; waited < timeoutMs; waited += 200)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return true;
                    }
                }
                Thread.Sleep(200);
            }
            return false;
        }
    }

    /// <summary>
    /// The controller and VPN driver stand-ins, started once for the tests that need them.
    /// </summary>
    public class StandIns : IDisposable
    {
        public readonly StringBuilder ControllerOutput = new StringBuilder();
        public readonly StringBuilder DriverOutput = new StringBuilder();

        /// <summary>
        /// Where the controller keeps its CA (its config's stateFolder).
        /// </summary>
        public static readonly string ControllerState = (string)Newtonsoft.Json.Linq.JObject.Parse(
            File.ReadAllText(Path.Combine(Programs.Out, "controller", "controller.json")))["stateFolder"];
        private readonly Process _controller;
        private Process _driver;

        public StandIns()
        {
            _controller = Programs.Start("dotnet", $"\"{Path.Combine(Programs.Out, "controller", "Controller.dll")}\"", ControllerOutput);
            _driver = Programs.Mono("VpnDriver.exe", "--remedy \"Maintenance tonight\" --commands", DriverOutput, null, true);
            if (!Programs.WaitFor(ControllerOutput, "profile link (certificate)") || !Programs.WaitFor(DriverOutput, "listening"))
            {
                throw new InvalidOperationException("The stand-ins did not start: " + ControllerOutput + DriverOutput);
            }
        }

        /// <summary>
        /// Stops the VPN driver and starts it again, as a restarting driver service would.
        /// </summary>
        /// <param name="requests">What each gateway asks after its login (the stand-in's --request arguments).</param>
        public void RestartDriver(string requests = "--remedy \"Maintenance tonight\"")
        {
            Programs.Stop(_driver);
            lock (DriverOutput)
            {
                DriverOutput.Clear();
            }
            _driver = Programs.Mono("VpnDriver.exe", requests + " --commands", DriverOutput, null, true);
            Assert.True(Programs.WaitFor(DriverOutput, "listening"), DriverOutput.ToString());
        }

        /// <summary>
        /// Raises a VPN driver event (a command line of the driver stand-in).
        /// </summary>
        public void Driver(string command)
        {
            _driver.StandardInput.WriteLine(command);
            _driver.StandardInput.Flush();
        }

        /// <summary>
        /// Starts the client, logs ann in through the UI stand-in and runs the check while the
        /// client is connected and its UI stays (it waits for a text that never comes).
        /// </summary>
        public void WhileConnected(Action<StringBuilder> check)
        {
            var home = Programs.NewHome();
            var pipe = "tests" + Guid.NewGuid().ToString("N");
            var clientOutput = new StringBuilder();
            var uiOutput = new StringBuilder();
            lock (DriverOutput)
            {
                DriverOutput.Clear();
            }
            using (var client = Programs.Mono("Stratus.exe", $"-u {pipe} -c", clientOutput, home))
            {
                Assert.True(Programs.WaitFor(clientOutput, "Process starting"), clientOutput.ToString());
                using (var ui = Programs.Mono("Ui.exe", $"--pipe evsatix.ui.{pipe} " + string.Join(" ",
                           Programs.Quote($"setProvidedUrl{{\"url\":\"{ProfileLink("local")}\"}}"), "verifyUserApproval", "wait:login",
                           Programs.Quote(LoginCredentials("ann", "ann-secret")), "wait:connected", "expect:never-shown"), uiOutput, home))
                {
                    Assert.True(Programs.WaitFor(uiOutput, "shown connected", 60000), uiOutput.ToString() + clientOutput);
                    check(uiOutput);
                    Programs.Stop(ui);
                }
                Programs.Stop(client);
            }
        }

        /// <summary>
        /// Starts a client program on a UI pipe of its own, then plays the UI stand-in against it:
        /// the profile link of the identity provider is set up, the login view awaited, then
        /// the steps given. The client is handed to the check while it still runs.
        /// </summary>
        public void PlayClient(string exe, string identityProvider, string[] steps, Action<Process, (int ExitCode, string Output), string> check, string home = null)
        {
            home = home ?? Programs.NewHome();
            var pipe = "tests" + Guid.NewGuid().ToString("N");
            var clientOutput = new StringBuilder();
            using (var client = Programs.Mono(exe, $"-u {pipe} -c", clientOutput, home))
            {
                Assert.True(Programs.WaitFor(clientOutput, "Process starting"), clientOutput.ToString());
                var ui = Programs.Run("Ui.exe", $"--pipe evsatix.ui.{pipe} " + string.Join(" ",
                    new[] { Programs.Quote($"setProvidedUrl{{\"url\":\"{ProfileLink(identityProvider)}\"}}"), "verifyUserApproval", "wait:login" }
                        .Concat(steps.Select(Programs.Quote))), home);
                check(client, ui, clientOutput.ToString());
                Programs.Stop(client);
            }
        }

        /// <summary>
        /// The UI step that logs in with a user's name and password.
        /// </summary>
        public static string LoginCredentials(string username, string password) =>
            $"loginCredentials{{\"username\":\"{username}\",\"password\":\"{password}\",\"rememberMe\":false,\"useStoredCredentials\":false}}";

        public string ProfileLink(string identityProvider)
        {
            lock (ControllerOutput)
            {
                return ControllerOutput.ToString().Split('\n').First(line => line.StartsWith($"profile link ({identityProvider})")).Split(new[] { ": " }, 2, StringSplitOptions.None)[1].Trim();
            }
        }

        public void Dispose()
        {
            Programs.Stop(_driver);
            Programs.Stop(_controller);
        }
    }
}
