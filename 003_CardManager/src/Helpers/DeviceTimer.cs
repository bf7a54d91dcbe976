using System;
using Xamarin.Forms;

namespace CardManager.Helpers
{
    /// <summary>
    /// Runs an action on the UI thread after each interval (once, or again and again), until
    /// stopped; Restart starts it afresh.
    /// </summary>
    public class DeviceTimer
    {
        private readonly Action _action;
        private readonly TimeSpan _interval;
        private readonly bool _repeat;
        private int _run;
        private bool _running;

        public DeviceTimer(Action action, TimeSpan interval, bool repeat, bool start)
        {
            _action = action;
            _interval = interval;
            _repeat = repeat;
            if (start)
                Start();
        }

        private void Start()
        {
            if (_running)
                return;
            _running = true;
            var run = ++_run;
            Device.StartTimer(_interval, () =>
            {
                if (!_running || run != _run)
                    return false;
                _action();
                if (!_repeat)
                    _running = false;
                return _repeat;
            });
        }

        public void Stop()
        {
            _running = false;
        }

        public void Restart()
        {
            Stop();
            Start();
        }
    }
}
