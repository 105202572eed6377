/*
 * Returns a millisecond tick count as a uint. The static constructor probes the winmm timeGetTime
 * call once, and if that probe throws, GetTickCount falls back to DateTime.Now ticks converted to
 * milliseconds.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    class TickCounter
    {
        static readonly bool hasMultimediaTimer;

        static TickCounter()
        {
            try
            {
                TimeGetTime();
                hasMultimediaTimer = true;
            }
            catch
            {
                hasMultimediaTimer = false;
            }
        }

        [DllImport("winmm", EntryPoint = "timeGetTime")]
        private static extern uint TimeGetTime();

        public static uint GetTickCount()
        {
            return hasMultimediaTimer ? TimeGetTime() : (uint)(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond);
        }
    }
}
