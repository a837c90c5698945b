/*
 * Base options type for this client's verbs, adding nothing to `WindowsOptions`.
 */
using WindowsShared.CommandLine;

namespace Stratus.WindowsClient.Options
{
    public class SharedOptions : WindowsOptions
    {
    }
}
