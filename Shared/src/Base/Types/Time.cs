/*
 * Time points and durations in seconds: Time stores seconds elapsed since a process-wide start
 * instant, and TimePassed stores a signed number of seconds. Adding or subtracting two Time values
 * yields a TimePassed, adding a TimePassed to a Time yields a Time, and implicit conversions from
 * double let plain numbers be used for either. Comparisons compare the stored seconds.
 */
using System;
using Shared.Debug;

namespace Shared.Base.Types
{
    public struct Time
    {
        /// <summary>
        /// Read once when the type's statics are initialised; every GetTimeInSecondsSinceStart
        /// result is measured from this instant.
        /// </summary>
        private static readonly DateTime StartTime = DateTime.UtcNow;

        internal readonly double SecondsSinceStart;

        private Time(double secondsSinceStart = 1)
        {
            SecondsSinceStart = secondsSinceStart;
        }

        public override string ToString()
        {
            return $"[time:{SecondsSinceStart}]";
        }

        public static Time GetTimeInSecondsSinceStart()
        {
            return new Time((DateTime.UtcNow - StartTime).TotalSeconds);
        }

        /// <summary>
        /// Advances by exactly one second; for example, time 4 becomes time 5.
        /// </summary>
        public static Time operator ++(Time currentTime)
        {
            return new Time(currentTime.SecondsSinceStart + 1);
        }

        public static implicit operator Time(double seconds)
        {
            return new Time((float)seconds);
        }

        public static TimePassed operator +(Time lhs, Time rhs)
        {
            return lhs.SecondsSinceStart + rhs.SecondsSinceStart;
        }

        public static TimePassed operator -(Time lhs, Time rhs)
        {
            // For example, time 5.5 minus time 2 gives delta:3.5; if rhs is later, the delta is
            // negative.
            return lhs.SecondsSinceStart - rhs.SecondsSinceStart;
        }

        public static bool operator >=(Time lhs, Time rhs)
        {
            return lhs.SecondsSinceStart >= rhs.SecondsSinceStart;
        }

        public static bool operator <=(Time lhs, Time rhs)
        {
            return lhs.SecondsSinceStart <= rhs.SecondsSinceStart;
        }
    }

    public struct TimePassed
    {
        private readonly double _seconds;

        private TimePassed(double seconds)
        {
            _seconds = seconds;
        }

        public override string ToString()
        {
            return $"delta:{_seconds}";
        }

        /// <summary>
        /// Uses the &lt; operator, so on equal values the other argument is returned, which holds
        /// the same seconds.
        /// </summary>
        public TimePassed Min(TimePassed other)
        {
            if (this < other)
            {
                return this;
            }

            return other;
        }

        public static TimePassed operator +(TimePassed start, TimePassed passed)
        {
            return start._seconds + passed._seconds;
        }

        public static TimePassed operator -(TimePassed start, TimePassed passed)
        {
            return start._seconds - passed._seconds;
        }

        /// <summary>
        /// Declared in TimePassed so it can read the private _seconds; time 10 plus delta 2.5 gives
        /// time 12.5 through Time's conversion from double.
        /// </summary>
        public static Time operator +(Time start, TimePassed passed)
        {
            return start.SecondsSinceStart + passed._seconds;
        }

        /// <summary>
        /// Lets a number such as 0 or 2.5 be used where a TimePassed is expected, as in Timeout's
        /// _addedTime = 0.
        /// </summary>
        public static implicit operator TimePassed(double seconds)
        {
            return new TimePassed(seconds);
        }

        public static bool operator >=(TimePassed lhs, TimePassed rhs)
        {
            return lhs._seconds >= rhs._seconds;
        }

        public static bool operator <=(TimePassed lhs, TimePassed rhs)
        {
            return lhs._seconds <= rhs._seconds;
        }

        public static bool operator >(TimePassed lhs, TimePassed rhs)
        {
            return lhs._seconds > rhs._seconds;
        }

        public static bool operator <(TimePassed lhs, TimePassed rhs)
        {
            return lhs._seconds < rhs._seconds;
        }
    }
}
