/*
 * Lists the outcomes of command-line parsing: success, missing verb, version request or error.
 */
using System.Runtime.Versioning;
using WindowsShared.CommandLine.Attributes;
using WindowsShared.CommandLine.Exceptions;

namespace WindowsShared.CommandLine
{
    public enum WindowsParsedResult
    {
        Success,
        NoVerb,
        VersionRequested,
        Error
    }
}
