/*
 * Adds logging, UI pipe and websocket switches shared by service-style verbs; each switch is
 * optional.
 */
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using WindowsShared.CommandLine;

namespace Stratus.WindowsClient.Options
{
    public class SharedServiceOptions : SharedOptions
    {
        /// <summary>
        /// The usage examples are generated from `ClientOptions`, not from this base type.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples => CreateExamples<ClientOptions>();

        [Option('f', "nofilelogging", Required = false, Default = false, HelpText = "Client doesn't log to file")]
        public bool NoLogToFile { get; set; }

        [Option('c', "stdout", Required = false, Default = false, HelpText = "Client logs to stdout")]
        public bool LogToConsole { get; set; }

        /// <summary>
        /// When not given on the command line, this stays null.
        /// </summary>
        [Option('u', "pipeargs", Required = false, Default = null, HelpText = "Define pipe name for UI and service communication")]
        public string UiPipeArgs { get; set; }

        /// <summary>
        /// When not given on the command line, this defaults to false.
        /// </summary>
        [Option('w', "websocket", Required = false, Default = false, HelpText = "Use websocket for UI to connect")]
        public bool Websocket { get; set; }
    }
}
