/*
 * Defines the command-line verbs: service runs the update service, self runs the self update, and
 * the hidden --s verb is handled like self; all three share WindowsOptions settings and generated
 * usage examples.
 */
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using WindowsShared.CommandLine;

namespace Windows.Updater.Service
{
    public class SharedOptions : WindowsOptions
    {
        [Usage]
        public static IEnumerable<Example> Examples => CreateExamples<SharedOptions>();
    }

    [Verb("--s", HelpText = "Backward compatible verb for old version", Hidden = true)]
    public class SelfUpdateBackwardOptions : SharedOptions
    {
    }
    
    [Verb("self", HelpText = "Run application in self update mode")]
    public class SelfUpdateOptions : SharedOptions
    {
    }

    [Verb("service", HelpText = "Run application in service mode")]
    public class ServiceOptions : SharedOptions
    {
    }
}
