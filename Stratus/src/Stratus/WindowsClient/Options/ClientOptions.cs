/*
 * Declares the `client` command-line verb, with the shared service options.
 */
using CommandLine;

namespace Stratus.WindowsClient.Options
{
    [Verb("client", HelpText = "Run as standard client")]
    public class ClientOptions : SharedServiceOptions
    {
    }
}
