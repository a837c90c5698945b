/*
 * Stopwatch on the UTC wall clock: construction records the start, Stop records the end, and
 * DiffString formats the difference in seconds, rounded to two decimals. For example, 1.234
 * seconds becomes "1.23".
 */
using System;

namespace Shared.Base.Types
{
    public class Timing 
    {
        private readonly DateTime _start;
        private DateTime _end;

        public Timing()
        {
            _start = DateTime.UtcNow;
        }

        public void Stop()
        {
            _end = DateTime.UtcNow;
        }

        public string DiffString()
        {
            return TimeDiffString(_start, _end);
        }

        private static double TimeDiff(DateTime start, DateTime now)
        {
            return Math.Round((now - start).TotalSeconds, 2);
        }

        private static string TimeDiffString(DateTime start, DateTime now)
        {
            return String.Format("{0:0.00}", TimeDiff(start, now));
        }
    }
}
