/*
 * Destination for log output. Each call receives the timestamp, the level and the
 * already-formatted text.
 */
using System;

namespace Shared.Debug.Interfaces
{
	public interface ILogTarget
	{
		void Log(DateTime time, LogLevel level, string output);
	}
}
