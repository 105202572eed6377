/*
 * Measures time with the Windows performance counter, adding the span of each Start/Stop pair to a
 * running total in seconds. StopwatchFactory chooses it on Windows and the managed stopwatch
 * elsewhere.
 */
#region
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Diagnostics;
#endregion
namespace NativeInterop
{
    internal class NativeStopwatch : IStopwatch
    {
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
        private static extern bool QueryPerformanceCounter(out long counter);
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        private static extern bool QueryPerformanceFrequency(out long frequency);
        /// <summary>
        /// Counter ticks per second, read once at construction and used to turn tick deltas into
        /// seconds.
        /// </summary>
        private readonly long frequency;
        /// <summary>
        /// Zero means not running; IsRunning and Stop both rely on this.
        /// </summary>
        private long startTicks;
        private double elapsedSeconds;
        public NativeStopwatch()
        {
            QueryPerformanceFrequency(out frequency);
        }
        #region IStopwatch Members
        public void Start()
        {
            QueryPerformanceCounter(out startTicks);
        }
        public void Stop()
        {
            // Stop without a prior Start adds nothing.
            if (startTicks == 0)
                return;
            long stopTicks;
            QueryPerformanceCounter(out stopTicks);
            // Negative deltas clamp to zero. Example: a delta of 25,000,000 ticks at a frequency
            // of 10,000,000 adds 2.5 s.
            elapsedSeconds +=
                (double)Math.Max(0, stopTicks - startTicks) / frequency;
            startTicks = 0;
        }
        public void Reset()
        {
            startTicks = 0;
            elapsedSeconds = 0;
        }
        public bool IsRunning
        {
            get { return startTicks != 0; }
        }
        /// <summary>
        /// Covers only completed Start/Stop intervals; time since the current Start is not included
        /// until Stop.
        /// </summary>
        public double ElapsedSeconds
        {
            get { return elapsedSeconds; }
        }
        public double ElapsedMilliseconds
        {
            get { return elapsedSeconds * 1000; }
        }
        public TimeSpan Elapsed
        {
            get { return TimeSpan.FromSeconds(elapsedSeconds); }
        }
        #endregion
        private const string KernelLibrary = "kernel32.dll";
    }
    internal static class StopwatchFactory
    {
        internal static IStopwatch Create()
        {
            if (!PlatformInfo.IsWindows)
                return new ManagedStopwatch();
            return new NativeStopwatch();
        }
    }
}
