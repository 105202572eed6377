/*
 * Connects diagnostic loggers to the GeoStream event sources that are switched on. Setup checks
 * each switch in LogSettings. For each one that is on, it calls the matching abstract hook with
 * that source's EventLogger from GeoStreamSettings, so a subclass decides which loggers to attach.
 * HookUpLogHandlers is a helper a hook can use to subscribe loggers to an EventLogger. When
 * live-stats logging is on, Setup also starts a background thread that writes entries on a fixed
 * interval.
 */
namespace Zennetia.SyraLor.GeoStream
{
    using System;
    using System.Threading;
    using NativeInterop;
    using Zennetia.SyraLor.Diagnostics;

    public abstract class AbstractEventLoggerHandlers
    {
        protected AbstractEventLoggerHandlers()
        {
            
        }

        protected abstract void HookUpGeoStreamLogHandler(EventLogger geoStreamEventLogger);
        protected abstract void HookUpFailedGeoCodeLogHandler(EventLogger failedGeoCodeEventLogger);
        protected abstract void HookUpRequestLogHandler(EventLogger requestEventLogger);
        protected abstract void HookUpWMSLogHandler(EventLogger wmsEventLogger);
        protected abstract void HookUpGeocodingLogHandler(EventLogger geocodingEventLogger);
        protected abstract void HookUpLiveStatsLogHandler(EventLogger liveStatsEventLogger);

        /// <summary>
        /// A second call runs every enabled hook again and starts another live-stats writer thread.
        /// </summary>
        public void Setup()
        {
            if (LogSettings.GeoStreamLogging)
            {
                HookUpGeoStreamLogHandler(GeoStreamSettings.GeoStreamLog);
            }

            if (LogSettings.HasFailedGeocodeLogFile)
            {
                HookUpFailedGeoCodeLogHandler(GeoStreamSettings.FailedGeoCodeLogger);
            }

            if (LogSettings.GeoStreamRequestLogging)
            {
                HookUpRequestLogHandler(GeoStreamSettings.RequestLogger);
            }

            if (LogSettings.WmsLogging)
            {
                HookUpWMSLogHandler(GeoStreamSettings.WMSLogger);
            }

            if (LogSettings.GeocodingLogging)
            {
                HookUpGeocodingLogHandler(GeoStreamSettings.GeocodingLogger);
            }

            if (LogSettings.LiveStatsLogging)
            {
                HookUpLiveStatsLogHandler(GeoStreamSettings.LiveStatsLogger);

                // This thread never ends but is a background thread, so it does not keep the
                // process alive. It writes one live-stats entry every 5 seconds.
                new Thread(() =>
                {
                    while (true)
                    {
                        // The thread sleeps before it writes, so the first entry comes about five
                        // seconds after Setup.
                        Thread.Sleep(TimeSpan.FromMilliseconds(5000));
                        GeoStreamSettings.LiveStatsLogger.WriteEntry(new LiveStatsLogEntry());
                    }
                }) { IsBackground = true }.Start();                
            }
        }

        /// <summary>
        /// Adds each logger's WriteEntry to LogEvent in array order. Passing no loggers leaves the
        /// event unchanged.
        /// </summary>
        public void HookUpLogHandlers(Zennetia.SyraLor.Diagnostics.EventLogger eventLogger, params Zennetia.SyraLor.Diagnostics.ILogger[] loggers)
        {
            foreach (var logger in loggers)
            {
                eventLogger.LogEvent += logger.WriteEntry;
            }
        }
    }
}
