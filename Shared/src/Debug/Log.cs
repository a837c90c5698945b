/*
 * Static front end for logging. Each level method captures the caller's file, member and line,
 * drops messages below the threshold, formats them, masks password values and hands them with a
 * UTC timestamp to the single Logger target. Setting Level updates the threshold, recomputes the
 * Is*Enabled flags and notifies OnLogLevelChanged subscribers. Logger starts as a timestamped
 * ConsoleLog and can be replaced by any ILogTarget.
 */
using System;
using System.Runtime.CompilerServices;
using Shared.Debug.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Shared.Debug
{
    public static class Log
    {
        public delegate void LogLevelChanged(LogLevel logLevel);
        /// <summary>
        /// Invoked synchronously from the Level setter with the new level; null while nobody has
        /// subscribed.
        /// </summary>
        public static LogLevelChanged OnLogLevelChanged;

        private static LogLevel _threshold;
        private static readonly Dictionary<string, string> SourceFileDictionary;

        /// <summary>
        /// Every message goes through Logger.Log, so a null value here makes each logging call
        /// throw.
        /// </summary>
        public static ILogTarget Logger { get; set; }

        public static LogLevel Level
        {
            get
            {
                return _threshold;
            }
            set
            {
                _threshold = value;
                // The flags are stored rather than computed, so they stay correct only because
                // this setter and the static constructor refresh them after each threshold change.
                IsDebugEnabled = WillLogLevel(LogLevel.Debug);
                IsTraceEnabled = WillLogLevel(LogLevel.Trace);
                IsDumpEnabled = WillLogLevel(LogLevel.Dump);
                NotifyOnLogLevelChanged(value);
            }
        }

        private static bool WillLogLevel(LogLevel level)
        {
            // Relies on LogLevel ordering: a level is logged when its value is at least the
            // threshold, so raising the threshold silences the lower levels.
            return level >= _threshold;
        }

        public static bool IsDumpEnabled { get; private set; }
        public static bool IsTraceEnabled { get; private set; }
        public static bool IsDebugEnabled { get; private set; }

        static Log()
        {
            // The default threshold is Debug, so Debug and every level ordered above it are
            // written until Level is changed.
            _threshold = LogLevel.Debug;
            IsDebugEnabled = WillLogLevel(LogLevel.Debug);
            IsTraceEnabled = WillLogLevel(LogLevel.Trace);
            IsDumpEnabled = WillLogLevel(LogLevel.Dump);
            SourceFileDictionary = new Dictionary<string, string>();
            Logger = new ConsoleLog(includeTimestamp: true);
        }

        private static string MaskPassword(string outputString)
        {
            // The case-insensitive substring test skips the regex for messages with no "password":
            // key.
            if (string.IsNullOrEmpty(outputString) ||
                outputString.IndexOf("\"password\":", StringComparison.CurrentCultureIgnoreCase) == -1)
            {
                return outputString;
            }

            // Replaces the quoted string value after "password":, escaped quotes included, with a
            // fixed mask; {"Password": "a\"b"} becomes {"password":"******"}. Only a colon
            // directly after the key is matched.
            outputString = Regex.Replace(outputString,
                                         "\"password\":\\s*\"[^\"\\\\]*(?:\\\\.[^\"\\\\]*)*\"",
                                         "\"password\":\"******\"",
                                         RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return outputString;
        }

        private static void OutputLog(LogLevel level, string message, string sourceFile, string memberName, int lineNumber)
        {
            if (!WillLogLevel(level))
            {
                return;
            }

            string outputString;

            // Above Debug only the level is prefixed, as in "Warn : disk full"; at Debug or below
            // the caller's location is added too.
            if (_threshold > LogLevel.Debug)
            {
                outputString = $"{level} : {message}";
            }
            else
            {
                var fileName = SourceFileDictionary.ContainsKey(sourceFile) ? SourceFileDictionary[sourceFile] : null;
                if (fileName == null)
                {
                    fileName = Path.GetFileNameWithoutExtension(Path.GetFullPath(sourceFile).TrimEnd(Path.DirectorySeparatorChar));
                    if (SourceFileDictionary.ContainsKey(sourceFile))
                    {
                        SourceFileDictionary[sourceFile] = fileName;
                    }
                }

                outputString = $"{level} : [{fileName} - {memberName}:{lineNumber}] {message}";
            }

            InternalLog(level, outputString);
        }

        public static void Trace(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Trace, message, sourceFile, memberName, lineNumber);
        }

        public static void Dump(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Dump, message, sourceFile, memberName, lineNumber);
        }

        public static void Debug(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Debug, message, sourceFile, memberName, lineNumber);
        }

        public static void Info(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Info, message, sourceFile, memberName, lineNumber);
        }

        public static void Warn(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Warn, message, sourceFile, memberName, lineNumber);
        }

        public static void Error(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Error, message, sourceFile, memberName, lineNumber);
        }

        public static void Fatal(string message,
            [CallerFilePath] string sourceFile = "",
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = 0)
        {
            OutputLog(LogLevel.Fatal, message, sourceFile, memberName, lineNumber);
        }

        /// <summary>
        /// Skips the threshold and all formatting and sends the text at Dump level; masking still
        /// applies.
        /// </summary>
        public static void Raw(string output)
        {
            InternalLog(LogLevel.Dump, output);
        }

        private static void InternalLog(LogLevel level, string outputString)
        {
            // The timestamp is taken in UTC here, so every target receives a UTC DateTime.
            Logger.Log(DateTime.UtcNow, level, MaskPassword(outputString));
        }

        private static void NotifyOnLogLevelChanged(LogLevel logLevel)
        {
            OnLogLevelChanged?.Invoke(logLevel);
        }
    }
}
