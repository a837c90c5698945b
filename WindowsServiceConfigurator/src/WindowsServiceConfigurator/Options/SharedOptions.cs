/*
 * Base for all three verbs, so anything bound to SharedOptions applies to every command. Program
 * runs ParseLogs on it for any parsed verb, and ProcessCommand reads Json to choose between
 * indented JSON of the raw contract and the sectioned text printout.
 */
using CommandLine;
using System.Collections.Generic;
using CommandLine.Text;
using WindowsShared.CommandLine;

namespace WindowsServiceConfigurator.Options
{

    public class SharedOptions : WindowsOptions
    {
        [Option('j', "json", Required = false, Default = false, HelpText = "Information returned is in JSON format and no 'Press any key to continue' prompt.")]
        public bool Json { get; set; }

        protected static IEnumerable<Example> SharedExamples => WindowsExamples<SharedOptions>();
    }
}
