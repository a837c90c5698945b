/*
 * Declares the `headless` command-line verb, with shared options and generated usage examples.
 */
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using WindowsShared.CommandLine;

namespace Stratus.WindowsClient.Options
{
    [Verb("headless", HelpText = "Run client as headless service (only use for Windows services)")]
    public class HeadlessOptions : SharedOptions
    {
        /// <summary>
        /// Usage examples are generated from this options type.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples => CreateExamples<HeadlessOptions>();
    }
}
