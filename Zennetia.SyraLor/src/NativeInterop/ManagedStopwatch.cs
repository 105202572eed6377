/*
 * Implements IStopwatch by forwarding each call to System.Diagnostics.Stopwatch. StopwatchFactory
 * returns it as the fallback when not on Windows.
 */
#region
using System;
using System.Diagnostics;
using Zennetia.SyraLor.Diagnostics;
#endregion
namespace NativeInterop
{
    internal class ManagedStopwatch : IStopwatch
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        public ManagedStopwatch()
        {
        }
        #region IStopwatch Members
        public void Start()
        {
            stopwatch.Start();
        }
        /// <summary>
        /// Stopping keeps the accumulated time, and a later Start resumes adding to it until Reset.
        /// </summary>
        public void Stop()
        {
            stopwatch.Stop();
        }
        public void Reset()
        {
            stopwatch.Reset();
        }
        public bool IsRunning
        {
            get { return stopwatch.IsRunning; }
        }
        /// <summary>
        /// Derived from whole milliseconds, so resolution is 1 ms: 1234 ms gives 1.234 s.
        /// </summary>
        public double ElapsedSeconds
        {
            get { return stopwatch.ElapsedMilliseconds / 1000.0; }
        }
        public double ElapsedMilliseconds
        {
            get { return stopwatch.ElapsedMilliseconds; }
        }
        public TimeSpan Elapsed
        {
            get { return stopwatch.Elapsed; }
        }
        #endregion
    }
}
