/*
 * Defines the "reset" verb. Program checks Configuration before Service, so passing both runs only
 * remove_config; passing neither makes ProcessCommand throw and Main return -1. Both paths print a
 * GenericContract, so a failed reset produces an "Error" section and exit code 78.
 */
using CommandLine;
using CommandLine.Text;
using System.Collections.Generic;
using WindowsShared.CommandLine;

namespace WindowsServiceConfigurator.Options
{
    [Verb("reset", HelpText = "Remove options for service.")]
    public class ResetOptions : SharedOptions
    {
        [Option('c', "config", Required = false, HelpText = "Reset current configuration for service")]
        public bool Configuration { get; set; }

        [Option('s', "service", Required = false, HelpText = "Reset service to make it reload configuration, reconnect etc.")]
        public bool Service { get; set; }

        [Usage]
        public static IEnumerable<Example> Examples => WindowsOptions.CreateExamples<ResetOptions>(new List<Example>
        {
            new Example("Reset the configuration used for service", new ResetOptions {Configuration = true}),
            new Example("Reload the service", new ResetOptions {Service = true}),
        });
    }
}
