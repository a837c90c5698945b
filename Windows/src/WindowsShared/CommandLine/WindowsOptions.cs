using System;
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using Shared.Debug;

namespace WindowsShared.CommandLine
{
    /// <summary>
    /// Base of every verb of the three programs: the options they all share.
    /// </summary>
    public class WindowsOptions
    {
        [Option('l', "loglevel", Required = false, Default = "Info", HelpText = "Log level: Dump, Trace, Debug, Info, Warn, Error or Fatal")]
        public string Level { get; set; }

        /// <summary>
        /// An unknown level name gives Info.
        /// </summary>
        public LogLevel GetParsedLogLevel()
        {
            return Enum.TryParse(Level, true, out LogLevel level) ? level : LogLevel.Info;
        }

        public static IEnumerable<Example> CreateExamples<T>() where T : WindowsOptions, new()
        {
            return CreateExamples<T>(new List<Example>());
        }

        public static IEnumerable<Example> CreateExamples<T>(List<Example> examples) where T : WindowsOptions, new()
        {
            examples.Add(new Example("Log in more detail", new T { Level = "Debug" }));
            return examples;
        }

        protected static IEnumerable<Example> WindowsExamples<T>() where T : WindowsOptions, new()
        {
            return CreateExamples<T>();
        }
    }
}
