/*
 * Collapses a burst of Debounce calls into one run of the latest function once interval
 * milliseconds have passed without a new call. A lock guards the latest function, its timestamp
 * and the waiting flag; only the first call of a burst starts a background task, which sleeps
 * until the quiet time is reached, clears the flag and then runs the newest function and waits for
 * it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace zalnetec.awm.ArcGis
{
    public class DebounceDispatcher
    {
        public string Name { get; }
        private DateTime lastInvokeTime;
        private readonly int interval;
        private readonly object locker = new object();
        private Func<Task> functionToInvoke;
        private bool isWaiting;

        public DebounceDispatcher(string name, int interval)
        {
            Name = name;
            this.interval = interval;
        }

        public void Debounce(Func<Task> action)
        {
            lock (locker)
            {
                functionToInvoke = action;
                lastInvokeTime = DateTime.UtcNow;

                if (isWaiting)
                {
                    return;
                }

                isWaiting = true;
                Task.Run(() =>
                {
                    int dt;
                    while ((DateTime.UtcNow - lastInvokeTime).TotalMilliseconds < interval)
                    {
                        dt = (int)(interval - (DateTime.UtcNow - lastInvokeTime).TotalMilliseconds);

                        if (dt < 0)
                        {
                            dt = 0;
                        }

                        Task.Delay(dt).Wait();
                    }

                    lock (locker)
                    {
                        // The flag is cleared before the function runs, so a call arriving during
                        // the run starts a new wait task that can overlap it.
                        isWaiting = false;
                    }

                    functionToInvoke().Wait();
                });
            }
        }
    }
}
