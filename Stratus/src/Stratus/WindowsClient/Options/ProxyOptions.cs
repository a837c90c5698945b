/*
 * Declares a `client` verb for the proxy client, with the shared service options.
 */
using CommandLine;

namespace Stratus.WindowsClient.Options
{
    [Verb("client", HelpText = "Run as proxy client")]
    public class ProxyOptions : SharedServiceOptions
    {
    }
}
