/*
 * Measures how long an action takes with a Stopwatch and hands the elapsed time to a callback. The
 * timeout overload also starts a one-shot timer that calls abortCallback if the action outlasts
 * the timeout.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace NativeInterop 
{
    static class Timing 
    {
        internal static void Measure(Action action, Action<TimeSpan> callback)
        {
            var watch = Stopwatch.StartNew();
            action();
            callback(watch.Elapsed);
        }

        internal static void Measure(Action action, Action<TimeSpan> callback, TimeSpan timeout, Action abortCallback)
        {
            var timer = new Timer(timeout.TotalMilliseconds) { AutoReset = false };
            // The abort callback runs on a timer thread and does not stop the action.
            timer.Elapsed += (o, a) => abortCallback();

            timer.Start();

            Measure(action, elapsed =>
                {
                    timer.Stop();
                    callback(elapsed);
                });
        }
    }
}
