/*
 * Raises Elapsed every Interval milliseconds by looping on one-second delays while IsRunning is
 * true. StartAsync counts elapsed milliseconds in steps of 1000 and fires at each non-zero
 * multiple of Interval, either directly or through a dispatcher the caller supplies. Stop clears
 * IsRunning, and the loop exits when it next checks the flag.
 */
using System;
using System.Threading.Tasks;

namespace  App.Common
{
    public class PortableTimer
    {
        public PortableTimer(double interval)
        {
            Interval = interval;
        }

        public event EventHandler Elapsed;

        private double interval;
        public double Interval
        {
            get { return interval; }
            set
            {
                if (value != interval)
                {
                    interval = value;
                }
            }
        }

        private bool isRunning;
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                if (value != isRunning)
                {
                    isRunning = value;
                }
            }
        }

        public async Task StartAsync(Action<Action> dispatcher = null)
        {
            double seconds = 0;
            IsRunning = true;
            while (IsRunning)
            {
                // With Interval 3000 this fires at 3000 and 6000. With 1500 it fires only at 3000
                // and 6000, because the count moves in 1000 steps. The non-zero test skips a
                // firing at start. Interval 0 gives NaN, so it never fires.
                if (seconds != 0 && seconds % Interval == 0)
                {
                    if (dispatcher != null)
                        dispatcher(() => { OnTimerElapsed(); });
                    else
                        OnTimerElapsed();
                }
                // Stop waits out this delay before the loop condition sees it.
                await Task.Delay(1000);
                seconds += 1000;
            }
        }

        /// <summary>
        /// Same as <see cref="StartAsync"/>, under the name the older encoder's view model calls.
        /// </summary>
        public Task Start(Action<Action> dispatcher = null)
        {
            return StartAsync(dispatcher);
        }

        public void Stop()
        {
            IsRunning = false;
        }
        protected virtual void OnTimerElapsed()
        {
            Elapsed?.Invoke(this, new EventArgs());
        }
    }
}
