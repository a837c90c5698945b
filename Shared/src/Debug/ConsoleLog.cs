/*
 * Writes each log entry to standard output as one line, colored by level and optionally prefixed
 * with a UTC timestamp.
 */
using System;
using System.Runtime.CompilerServices;
using Shared.Debug.Interfaces;

namespace Shared.Debug
{
    public class ConsoleLog : ILogTarget
    {
        private bool _includeTimestamp;

        public ConsoleLog(bool includeTimestamp = true)
        {
            _includeTimestamp = includeTimestamp;
        }

        /// <summary>
        /// Maps each level to a console color; any level not listed, such as Trace or Dump, falls
        /// back to Gray.
        /// </summary>
        public static ConsoleColor TextColor(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return ConsoleColor.Cyan;
                case LogLevel.Error:
                    return ConsoleColor.Red;
                case LogLevel.Fatal:
                    return ConsoleColor.DarkRed;
                case LogLevel.Info:
                    return ConsoleColor.White;
                case LogLevel.Warn:
                    return ConsoleColor.Yellow;
                default:
                    return ConsoleColor.Gray;
            }
        }

        private void SetColor(LogLevel level)
        {
            Console.ForegroundColor = TextColor(level);
        }

        /// <summary>
        /// Synchronized locks on this instance so that the color change and the write of one call
        /// are not interleaved with another call's; the color stays set afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(DateTime time, LogLevel level, string output)
        {
            SetColor(level);
            Console.WriteLine(_includeTimestamp ? $"[{time.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'")}] {output}" : output);
        }
    }
}
