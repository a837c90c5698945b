/*
 * Raises Triggered after a fixed interval in milliseconds. With AutoSchedule, each firing
 * schedules the next one after the handlers return; otherwise one timer repeats by itself.
 * ScheduleNewUpdate replaces any running timer, and Reset stops it. Every start and stop goes
 * through one lock.
 */
using System.Timers;
using Timer = System.Timers.Timer;

namespace Shared.Utility
{
    public class UpdateScheduler
    {
        public delegate void ScheduleTriggered();

        public event ScheduleTriggered Triggered;

        public bool AutoSchedule { get; }

        private readonly object _scheduleLock = new object();
        private readonly int _interval;
        private Timer _timer;

        public UpdateScheduler(int interval, bool autoSchedule = true)
        {
            _interval = interval;
            AutoSchedule = autoSchedule;
        }

        public void Reset()
        {
            StopScheduledUpdate();
        }

        private void StopScheduledUpdate()
        {
            lock (_scheduleLock)
            {
                if (_timer == null)
                {
                    return;
                }

                // Unsubscribing stops a stopped timer's pending Elapsed from reaching the handler
                // through this subscription.
                _timer.Elapsed -= NotifyTriggered;
                _timer.Stop();
                _timer = null;
            }
        }

        public void ScheduleNewUpdate()
        {
            lock (_scheduleLock)
            {
                // Monitor locks are re-entrant, so taking _scheduleLock again inside
                // StopScheduledUpdate does not deadlock.
                StopScheduledUpdate();

                _timer = new Timer();
                _timer.Elapsed += NotifyTriggered;
                _timer.Interval = _interval;
                // With AutoSchedule the timer fires once and NotifyTriggered makes a new one, so
                // the interval counts from the end of the handlers.
                _timer.AutoReset = !AutoSchedule;
                _timer.Enabled = true;
            }
        }

        private void NotifyTriggered(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Triggered?.Invoke();

            if (AutoSchedule)
            {
                ScheduleNewUpdate();
            }
        }
    }
}
