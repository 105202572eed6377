/*
 * Provides no-op gauge hooks. Calls to BeginGauge and EndGauge are removed at compile time unless
 * PERFORMANCE_GAUGE is defined where they are called.
 */
using System.Diagnostics;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal class PerformanceGauge
    {
        public PerformanceGauge()
        {
        }

        [Conditional("PERFORMANCE_GAUGE")]
        public static void BeginGauge(string name)
        {
        }

        [Conditional("PERFORMANCE_GAUGE")]
        public static void EndGauge(string name)
        {
        }

        public static void Empty()
        {
        }
    }
}
