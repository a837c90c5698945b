/*
 * Defines the "get" verb, whose two flags select which read request Program sends to the service.
 * Program checks Status before Configuration, so with both set only the status is fetched, and
 * with neither set ProcessCommand throws "Invalid command" and Main returns -1.
 */
using CommandLine;
using CommandLine.Text;
using System.Collections.Generic;
using WindowsShared.CommandLine;

namespace WindowsServiceConfigurator.Options
{
    [Verb("get", HelpText = "Retrieve information about the running service.")]
    public class GetOptions : SharedOptions
    {
        [Option('s', "status", Required = false, HelpText = "Display status information such as 'connected', errors etc.")]
        public bool Status { get; set; }

        [Option('c', "config", Required = false, HelpText = "Display the current configuration used for the service.")]
        public bool Configuration { get; set; }

        /// <summary>
        /// CommandLineParser reads this Usage property to print the examples in help;
        /// CreateExamples receives the verb-specific list.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples => WindowsOptions.CreateExamples<GetOptions>(new List<Example>
        {
            new Example("Get the current status ('connected', 'idle' etc.) for service", new GetOptions {Status = true}),
            new Example("Get the current configuration used for service", new GetOptions {Configuration = true}),
        });
    }
}
