/*
 * Base class for periodic jobs. A System.Timers.Timer calls the subclass's Elapsed on a
 * thread-pool thread at a fixed interval, and any exception is logged with the worker name instead
 * of escaping. Start and Stop switch the timer on and off, and Dispose releases it.
 */
using System;
using System.Timers;
using Serilog;

namespace Workers
{
    public abstract class BaseWorker : IDisposable
    {
        #region Fields
        private readonly string _name;
        private readonly Timer _timer;
        #endregion

        #region Constructors
        protected BaseWorker(string name, TimeSpan interval, bool autoStart)
        {
            _name = name;
            // The interval is in milliseconds and must be positive, or the Timer constructor
            // throws; autoStart true starts firing at once, and AutoReset defaults to repeating.
            _timer = new Timer(interval.TotalMilliseconds) { Enabled = autoStart };
            _timer.Elapsed += OnTimerElapsed;
        }
        #endregion

        #region Methods
        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        public abstract void Elapsed();

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs can overlap when one lasts longer than the interval, because the timer
                // keeps firing on other threads.
                Elapsed();
            }
            catch (Exception ex)
            {
                // The exception is caught so the failure is only logged.
                Log.Error(ex, "{WorkerName}: {Message}", _name, ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
        }
        #endregion
    }
}
