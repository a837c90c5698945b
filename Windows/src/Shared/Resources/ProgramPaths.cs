using System;
using System.IO;

namespace Windows.Shared.Resources
{
    /// <summary>
    /// Where the programs keep their files: per user, machine-wide, and the temporary folder
    /// that the user's client and the services share.
    /// </summary>
    public static class ProgramPaths
    {
        public static string GetLogsPath(string appId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appId, "Logs");
        }

        public static string GetProgramDataPath(string appId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appId);
        }

        public static string TempEvsaTixPath => Path.Combine(Path.GetTempPath(), ApplicationConstants.Id);
    }
}
