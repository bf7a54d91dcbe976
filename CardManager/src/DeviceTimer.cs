using System;
using Xamarin.Forms;

namespace CardManager
{
    /// <summary>
    /// Runs an action on the main thread after each interval (once, unless repeating) through
    /// Device.StartTimer; Stop ends it and Restart starts it again from a full interval.
    /// </summary>
    public class DeviceTimer
    {
        readonly Action action;
        readonly TimeSpan interval;
        readonly bool repeat;
        int run;

        public bool IsRunning { get; private set; }

        public DeviceTimer(Action action, TimeSpan interval, bool repeat, bool start)
        {
            this.action = action;
            this.interval = interval;
            this.repeat = repeat;
            if (start)
                Restart();
        }

        public void Restart()
        {
            Stop();
            IsRunning = true;
            var thisRun = run;
            Device.StartTimer(interval, () =>
            {
                if (!IsRunning || thisRun != run)
                    return false;
                action?.Invoke();
                IsRunning = repeat;
                return repeat;
            });
        }

        public void Stop()
        {
            IsRunning = false;
            run++;
        }
    }
}
