using System;

namespace Shared.Base.Types
{
    /// <summary>
    ///     Class that manages time outs (usually for network calls).
    ///     Keeps track of?
    ///     - What time has currently passed
    ///     - What time triggers a timeout
    ///     - Special behaviours for timeouts
    /// </summary>
    public class Timeout
    {
        /// <summary>
        /// Inactive always reports a timeout. ForceNeverTimeout never does. Normal compares the
        /// elapsed time with the limit.
        /// </summary>
        public enum Behavior
        {
            Inactive,
            Normal,
            ForceNeverTimeout
        }

        private readonly TimePassed _normalTimeout;
        private readonly Behavior _defaultBehavior;

        /// <summary>
        /// The start of the current timing window. Null means the first check will start it.
        /// </summary>
        private Time? _errorTime;
        /// <summary>
        /// Nothing in this class ever sets this to true.
        /// </summary>
        private bool _forceTimeout;

        protected TimePassed CurrentTimeout => _normalTimeout + _addedTime; 

        public Behavior TimeoutBehavior { get; set; }

        /// <summary>
        /// Extra time added to _normalTimeout. It is cleared by Reset.
        /// </summary>
        private TimePassed _addedTime = 0;

        public Timeout(TimePassed timeout, Behavior timeoutBehavior = Behavior.Normal)
        {
            _normalTimeout = timeout;
            TimeoutBehavior = timeoutBehavior;
            _defaultBehavior = timeoutBehavior;
        }

        /// <summary>
        /// Starts the window at newTime and switches behavior, but keeps any added buffer.
        /// </summary>
        public void ActivateTimeout(Time newTime, Behavior behavior = Behavior.Normal)
        {
            TimeoutBehavior = behavior;
            _errorTime = newTime;
        }

        /// <summary>
        ///     Evaluates if the call has timed out given the [current] time. Should usually be called every time a response is
        ///     received, and when the time is right (usually every tick).
        /// </summary>
        public virtual bool HasTimedOut(Time newTime)
        {
            // Inactive returns true, so every check counts as timed out.
            if (TimeoutBehavior == Behavior.Inactive)
            {
                return true;
            }

            if (TimeoutBehavior == Behavior.ForceNeverTimeout)
            {
                return false;
            }

            // For example, with a 5 s limit and 3 s added, the check uses 8 s.
            var timeout = _normalTimeout + _addedTime;

            return InternalHasTimedOut(newTime, timeout);
        }

        private bool InternalHasTimedOut(Time newTime, TimePassed timeout)
        {
            var ret = false;
            if (_errorTime == null)
            {
                // The first check with no window only starts one, so it returns false unless the
                // limit is zero or less.
                _errorTime = newTime;
            }
            
            if (_forceTimeout || (newTime - _errorTime >= timeout))
            {
                _forceTimeout = false;
                ret = true;
                // Each timeout restarts the window at newTime. It can fire again only after
                // another full timeout has passed.
                _errorTime = newTime;
            }

            return ret;
        }

        /// <summary>
        ///     Resets the internal state of this timeout instance. Should be called every time the error has been resolved, so an
        ///     accumulation of network calls in a row doesn't trigger the timeout.
        /// </summary>
        public void Reset()
        {
            // Restores the constructor's behavior, clears the buffer, and reopens the window on
            // the next check.
            TimeoutBehavior = _defaultBehavior;
            _addedTime = 0;
            _errorTime = null;
        }

        /// <summary>
        ///     Extends the timeout by increasing the reference <see cref="TimePassed"/> by the input <see cref="TimePassed"/>.
        /// </summary>
        public void AddTimeoutBuffer(TimePassed addedTime)
        {
            // The buffer adds up across calls until Reset is called.
            _addedTime += addedTime;
        }
    }

    /// <summary>
    ///     This Timeout will extend it's own timeout until the threshold is reached. May save bandwidth for the client while the server is trying to 
    ///     serve a large response.
    /// </summary>
    public class TimeoutIncreasing : Timeout
    {
        /// <summary>
        /// The upper limit on CurrentTimeout. It must be at least the base timeout.
        /// </summary>
        private readonly TimePassed _threshold;

        /// <summary>
        /// The behavior works as follows:
        /// 1. When we have timed-out, we add a buffer <see cref="TimePassed"/> of [threshold - timeout].
        /// 2. The current timeout is increased to the threshold.
        /// 3. All following <see cref="HasTimedOut"/> checks will use the increased timeout, until the threshold is reached.
        /// 4. When we hit the threshold, we are back to normal behavior.
        /// </summary>
        public TimeoutIncreasing(TimePassed timeout, TimePassed threshold, Behavior behavior = Behavior.Normal)
            : base(timeout, behavior)
        {
            _threshold = threshold;
            // This check runs after base construction, so an invalid threshold throws only once
            // the base has been built.
            if (threshold < timeout)
            {
                throw new InvalidOperationException("Threshold cant be lower than timeout");
            }
        }

        public override bool HasTimedOut(Time newTime)
        {
            var ret = base.HasTimedOut(newTime);

            // With a 5 s timeout and a 20 s threshold, the limit grows 5 → 10 → 20. After that it
            // stays at 20, because the buffer added is 0.
            if (ret && CurrentTimeout <= _threshold)
            {
                // Only add buffer until we hit the desired { threshold } time.
                var addedTimeBuffer = CurrentTimeout.Min(_threshold - CurrentTimeout);
                AddTimeoutBuffer(addedTimeBuffer);
            }

            return ret;
        }
    }
}
