using Shared.Client.Logic;

namespace WindowsShared.CommandLine
{
    /// <summary>
    /// The result of parsing the command line.
    /// </summary>
    public enum WindowsParsedResult
    {
        Success,
        NoVerb,
        VersionRequested,
        Error
    }
}
