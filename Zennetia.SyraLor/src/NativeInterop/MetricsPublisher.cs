namespace NativeInterop
{
    /// <summary>
    /// Connects the native engine's metrics (counters, gauges and profile timers) to
    /// <see cref="MetricRegistry"/>: the engine calls the registered recorders whenever it counts,
    /// measures or times something. The caller keeps the delegates alive (MetricRegistry holds
    /// them in static fields).
    /// </summary>
    internal static class MetricsPublisher
    {
        /// <summary>
        /// True when the native engine is loaded. Without it there are no native metrics to
        /// forward, so registering is skipped rather than raising the load error: MetricRegistry
        /// registers from its static constructor and stays usable for managed metrics.
        /// </summary>
        private static bool EngineLoaded
        {
            get { return Zennetia.SyraLor.Settings.LoadError == null; }
        }

        internal static void RegisterIncrement(MetricRegistry.BucketAction handler)
        {
            if (EngineLoaded)
                NativeMetricsCallbacks.RegisterCounterIncrementCallback(handler);
        }

        internal static void RegisterDecrement(MetricRegistry.BucketAction handler)
        {
            if (EngineLoaded)
                NativeMetricsCallbacks.RegisterCounterDecrementCallback(handler);
        }

        internal static void RegisterGauge(MetricRegistry.RecordHandler handler)
        {
            if (EngineLoaded)
                NativeMetricsCallbacks.RegisterGaugeCallback(handler);
        }

        internal static void RegisterTimer(MetricRegistry.RecordHandler handler)
        {
            if (EngineLoaded)
                NativeMetricsCallbacks.RegisterTimerCallback(handler);
        }
    }
}
