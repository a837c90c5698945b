/*
 * Severities from Dump (0) to Fatal (6). The implicit values rise with member order, so a numeric
 * comparison can serve as a threshold.
 */
namespace Shared.Debug
{
	public enum LogLevel
	{
		Dump,
		Trace,
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}
}
