/*
 * Fans each log entry out to several targets in the order they were given, and disposes those that
 * are disposable when it is itself disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Debug.Interfaces;

namespace Shared.Debug
{
    public class CompositeLogger : ILogTarget, IDisposable
    {
        private readonly IList<ILogTarget> _loggers;

        public CompositeLogger(params ILogTarget[] logTargets)
        {
            // Null targets passed to the constructor are dropped here; Add does no such filtering.
            _loggers = logTargets.Where(logTarget => logTarget != null).ToList();
        }

        public void Log(DateTime time, LogLevel level, string message)
        {
            foreach (var logger in _loggers)
            {
                logger.Log(time, level, message);
            }
        }

        public void Dispose()
        {
            foreach (var logger in _loggers)
            {
                (logger as IDisposable)?.Dispose();
            }
        }

        public void Add(ILogTarget logger)
        {
            _loggers.Add(logger);
        }
    }
}
