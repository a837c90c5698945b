/*
 * Runs the configurator command line: it parses one of the get, set or reset verbs, sets up file
 * logging, and sends one request to the background service. Each verb handler turns the returned
 * contract into ConsoleOutput and passes both to ProcessCommand. ProcessCommand prints either the
 * formatted sections or the contract as JSON and then picks the exit code. Main returns 0 on
 * success, 78 when an error section is present, and -1 for parse failures, empty or invalid
 * commands and any exception.
 */
using CommandLine;
using Newtonsoft.Json;
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Configurator.Contracts;
using Shared.Utility.Version;
using System;
using Windows.Shared.Logs;
using Windows.Shared.Pipe;
using Windows.Shared.Resources;
using Windows.Shared.Service;
using Windows.Shared.SettingsManagement;
using WindowsServiceConfigurator.Options;
using WindowsServiceConfigurator.Print;
using WindowsShared.CommandLine;
using static System.String;
using static WindowsShared.CommandLine.WindowsCommandLineParser;
using ColoredConsole = System.Console;

namespace WindowsServiceConfigurator
{
    internal static class Program
    {
        private static ServiceContext CreateServiceContext()
        {
            // The plap pipe is chosen only when the registry value is exactly 1; any other value
            // selects the headless pipe.
            bool isPlap = RegistryManager.ReadRegValueInt(RegistryQueries.RegistryIsPlap) == 1;
            Log.Info($"Configurator is connecting to {(isPlap ? "SSO" : "Headless")}");
            // The second factory argument is passed through exactly as written.
            return new ServiceContext(new PipeClientFactory(isPlap ? ServiceConstants.PlapPipeServiceName : ServiceConstants.PipeServiceName, 5));
        }

        /// <summary>
        /// Stays null until the ServiceContext property is first read.
        /// </summary>
        private static ServiceContext _serviceContext;

        /// <summary>
        /// Created once, at first use inside Main's error handling, so every request in a run goes
        /// over the pipe chosen above and a registry failure ends with Main's exit code.
        /// </summary>
        private static ServiceContext ServiceContext => _serviceContext ??= CreateServiceContext();

        /// <summary>
        /// Every handler and the lazy ServiceContext run inside this try, so failures turn into a
        /// message on standard error and exit code -1.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                var parsed = Parse<GetOptions, SetOptions, ResetOptions>(args, ColoredConsole.Out);
                // Every verb derives from SharedOptions, so logging is configured for any
                // successful parse and before MapResult calls the handler.
                parsed.InnerParsed.WithParsed<SharedOptions>(ParseLogs);
                // The final lambda receives parse errors, including help and version requests, and
                // returns -1; CommandLineParser has already written its text to Console.Out.
                var result = parsed.MapResult(
                    (GetOptions opts) => RunGetOptions(opts),
                    (SetOptions opts) => RunSetOptions(opts),
                    (ResetOptions opts) => RunResetOptions(opts),
                    _ => -1
                    );

                return result;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"Could not complete request: '{ex.Message}'");
                ColoredConsole.Error.WriteLine("Access Denied: The requested action requires elevated privileges.");
                return -1;
            }
            catch (Exception ex)
            {
                Log.Error($"Could not complete request: '{ex.Message}'");
                ColoredConsole.Error.WriteLine("Error occurred while processing the request: " + ex.Message);
                return -1;
            }
        }

        private static void ParseLogs(SharedOptions options)
        {
            Log.Logger = new FileLog(ProgramPaths.GetLogsPath(ApplicationConstants.Id), "configurator");
            // The command-line level is applied first, and a level read from the registry replaces
            // it whenever ReadLogLevelRegistry returns true.
            Log.Level = options.GetParsedLogLevel();

            if (LogUtil.ReadLogLevelRegistry(out var level))
            {
                Log.Level = level;
            }
            Log.Info($"Application Version: {ApplicationVersion.Current().Version}");
        }

        private static int RunSetOptions(SetOptions options)
        {
            var config = new ConfigurationContract
            {
                ControllerUrl = options.ControllerUrl,
                Password = options.Password,
                Username = options.Username,
                AuthenticationCertificatePath = options.AuthenticationCertificatePath,
                AuthenticationCertificatePassword = options.AuthenticationCertificatePassword,
                LocalComputerCertificateName = options.LocalComputerCertificateName
            };

            // With no settable option given, the method returns -1 silently, without output and
            // without contacting the service.
            if (config.IsEmpty())
            {
                return -1;
            }

            var result = ServiceContext.SendConfiguration(config);
            var consoleOutput = ConfigurationContractPrint.GetOutput(result);
            return ProcessCommand(result, consoleOutput, options);
        }

        private static int RunGetOptions(GetOptions options)
        {
            object result = null;
            ConsoleOutput consoleOutput = null;
            // Only one request is sent; Status takes precedence, and with neither flag both locals
            // stay null, so ProcessCommand throws.
            if (options.Status)
            {
                result = ServiceContext.FetchStatus();
                consoleOutput = StatusContractPrint.GetOutput((StatusContract)result);
            }
            else if (options.Configuration)
            {
                result = ServiceContext.GetConfig();
                consoleOutput = StoredConfigurationContractPrint.GetOutput((StoredConfigurationContract)result);
            }

            return ProcessCommand(result, consoleOutput, options);
        }

        private static int RunResetOptions(ResetOptions options)
        {
            object result = null;
            ConsoleOutput consoleOutput = null;
            // Configuration takes precedence over Service; with neither flag ProcessCommand throws
            // "Invalid command".
            if (options.Configuration)
            {
                result = ServiceContext.RemoveConfig();
                consoleOutput = GenericContractPrint.GetOutput((GenericContract)result);
            }
            else if (options.Service)
            {
                result = ServiceContext.RequestReload();
                consoleOutput = GenericContractPrint.GetOutput((GenericContract)result);
            }

            return ProcessCommand(result, consoleOutput, options);
        }

        /// <summary>
        /// Returns 78 when the output holds an "Error" section of any size or an "Errors" section
        /// with at least one item, and 0 otherwise; the sections are checked even when JSON was
        /// printed.
        /// </summary>
        private static int ProcessCommand(object command, ConsoleOutput console, SharedOptions options)
        {
            // Reached when a get or reset verb had none of its flags set; Main turns the exception
            // into -1.
            if (command == null || console == null)
            {
                throw new Exception("Invalid command");
            }

            Log.Info("Printing result..");

            if (options.Json)
            {
                // JSON output is the raw contract object rather than the sections, so scripts see
                // every field the service returned.
                ColoredConsole.WriteLine(JsonConvert.SerializeObject(command, Formatting.Indented));
            }
            else
            {
                ContractPrinter.Print(console);
            }

            // && binds tighter than ||, so an "Error" section counts even when empty, while
            // "Errors" counts only with items; a "Status" or "Failure" section never counts.
            if (console.Sections.Exists(output => output.Name == "Error" || output.Name == "Errors" && output.Items.Count > 0))
            {
                return 78;
            }

            return 0;
        }
    }
}
