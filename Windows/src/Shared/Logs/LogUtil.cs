using Microsoft.Win32;
using Shared.Debug;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;

namespace Windows.Shared.Logs
{
    /// <summary>
    /// Reads log level overrides from the 32-bit registry view. A missing or unparsable value
    /// yields Warn and false, so callers keep their own level.
    /// </summary>
    public static class LogUtil
    {
        public static bool ReadLogLevelRegistry(out LogLevel parsedLogLevel)
        {
            return ReadLogLevelKey(RegistryQueries.RegistryLogLevel, out parsedLogLevel);
        }

        public static bool ReadPlapLogLevelRegistry(out LogLevel parsedLogLevel)
        {
            return ReadLogLevelKey(RegistryQueries.RegistryPlapLogLevel, out parsedLogLevel);
        }

        private static bool ReadLogLevelKey(RegistryQuery query, out LogLevel parsedLogLevel)
        {
            var value = RegistryManager.ReadRegValue(query, RegistryView.Registry32);
            // Enum parsing ignores case, so "debug" and "Debug" both match.
            if (!string.IsNullOrEmpty(value) && System.Enum.TryParse(value, true, out parsedLogLevel)) return true;
            
            parsedLogLevel = LogLevel.Warn;
            return false;
        }
    }
}
