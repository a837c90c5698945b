/*
 * Declares the `plap` command-line verb plus a hidden `--plap` alias that inherits all of its
 * options.
 */
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using WindowsShared.CommandLine;

namespace Stratus.WindowsClient.Options
{
    [Verb("plap", HelpText = "Run client as Windows SSO service (only use for Windows services)")]
    public class PlapOptions : SharedOptions
    {
        [Usage]
        public static IEnumerable<Example> Examples => CreateExamples<PlapOptions>();
    }

    /// <summary>
    /// The hidden `--plap` verb adds nothing, so it parses exactly like `plap`.
    /// </summary>
    [Verb("--plap", HelpText = "Run client as Windows SSO service (only use for Windows services)", Hidden = true)]
    public class PlapBackwardCompatibilityOptions : PlapOptions
    {
        
    }
}
