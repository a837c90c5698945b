/*
 * Entry point of the updater: parses the service, self or --s verb, sets the log level, and runs
 * the chosen mode. Service mode logs to the updater file and hosts UpdateService; both self verbs
 * log to updater_bootloader and run SelfUpdate.Update. Each mode returns success once its work
 * returns, and a parse error gives failure.
 */
using System;
using CommandLine;
using Shared.Debug;
using Shared.Utility.Version;
using WindowsShared.CommandLine;
using Windows.Shared.Logs;
using Windows.Shared.Resources;
using Windows.Shared.Service;

namespace Windows.Updater.Service
{
    static class Program
    {
        const int ExitCodeSuccess = 0;
        const int ExitCodeFailure = -1;

        [STAThread]
        static void Main(string[] args)
        {
            // Failure stays the exit code unless MapResult runs and assigns a mode's result.
            Environment.ExitCode = ExitCodeFailure;
            
            var parser = WindowsCommandLineParser.Parse<ServiceOptions, SelfUpdateOptions, SelfUpdateBackwardOptions>(args, Console.Out);
            var versionString = "ApplicationVersion: " + ApplicationVersion.Current().Version;
            parser.InnerParsed.WithParsed<WindowsOptions>(options =>
            {
                Log.Level = options.GetParsedLogLevel();
                // A level stored in the registry overrides the command-line level; a missing or
                // unreadable value keeps the command-line level.
                if (LogUtil.ReadLogLevelRegistry(out var parsedLogLevel))
                {
                    Log.Level = parsedLogLevel;
                }
            })
            .WithNotParsed(errors =>
            {
                // On a parse error the default level is Warn, and the result below maps to
                // failure.
                Log.Level = LogLevel.Warn;
            });
            
            // The hidden --s verb takes the same path as self.
            Environment.ExitCode = parser.MapResult<ServiceOptions, SelfUpdateOptions, SelfUpdateBackwardOptions, int>(
                opts => RunServiceOptions(versionString),
                opts => RunSelfUpdateOptions(versionString),
                opts => RunSelfUpdateOptions(versionString),
                _ => ExitCodeFailure
            );
            
            Log.Info("Exiting");
        }

        private static int RunServiceOptions(string versionString)
        {
            Log.Logger = new FileLog(ProgramPaths.GetProgramDataPath("EvsaTix"), "updater");
            Log.Info(versionString);
            Log.Info("Starting in update service mode");
            
            WindowsService.Start(new UpdateService());
            
            return ExitCodeSuccess;
        }
        
        private static int RunSelfUpdateOptions(string versionString)
        {
            // A separate log file name keeps the self update log apart from the service log in the
            // same EvsaTix folder.
            Log.Logger = new FileLog(ProgramPaths.GetProgramDataPath("EvsaTix"), "updater_bootloader");
            Log.Info(versionString);
            Log.Info("Starting in self update mode");
            
            SelfUpdate.Update();
            
            return ExitCodeSuccess;
        }
    }
}
