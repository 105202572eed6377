/*
 * Builds the loggers for GeoStream diagnostics and attaches them to the event loggers that the
 * base class passes to its hook methods. Each hook override hands a fixed set of loggers to
 * HookUpLogHandlers. Those loggers come from LazyValue fields, whose static factories use
 * LogSettings to decide whether to write a file under GeoStreamSettings.LogsDirectory, wrap it in
 * a filter, or return a NullLogger. CreateFileLogger is the one place where file paths and size
 * limits are chosen, and the constructor passes the same directory to
 * NativeMethods2.SetLoggingFolder.
 */
using System.IO;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Diagnostics;


namespace NativeInterop
{
    /// <summary>
    /// Sets up the default diagnostic logging handlers.
    /// This class only contains configuration, static functions could also be used
    /// to achieve the same result but code cleanliness and readability is improved
    /// by having all the configuration in the declarative syntax of this class.
    /// </summary>
    class GeoStreamLogHandlers : AbstractEventLoggerHandlers
    {
        public GeoStreamLogHandlers()
        {
            // The native logging folder is the same directory that CreateFileLogger combines with
            // each file name, so both sides write to one place.
            NativeMethods2.SetLoggingFolder(GeoStreamSettings.LogsDirectory);
        }


        static ILogger CreateGeoStreamLog()
        {
            // When the setting is off, a NullLogger is returned instead of null, so the hooks that
            // list geoStreamLog still receive a usable logger.
            if (LogSettings.GeoStreamLogging)
            {
                return GeoStreamLogHandlers.CreateFileLogger("geoStream.log");
            }
            return new NullLogger();
        }
        static ILogger CreateExceptionLog()
        {
            if (LogSettings.ExceptionLogging)
            {
                // The exceptions file is wrapped in a LogTypeFilter for LogType.Error rather than
                // written to directly.
                return new LogTypeFilter(LogType.Error, GeoStreamLogHandlers.CreateFileLogger("geoStreamExceptions.log"));
            }
            return new NullLogger();
        }

        static ILogger CreateFailedGeocodeLog()
        {
            // This logger and the WMS, geocoding and live-stats loggers below are created without
            // consulting any LogSettings flag.
            return GeoStreamLogHandlers.CreateFileLogger("failedGeocodes.log");
        }
        static ILogger CreateAllRequestsLog()
        {
            return new PredicateFilter(delegate(LogEntry entry)
            {
                // The predicate is true only for entries whose Direction is LogDirection.None.
                return entry.Direction == LogDirection.None;
            }, GeoStreamLogHandlers.CreateFileLogger("geoStreamAllRequests.log"));
        }

        static ILogger CreateRequestLog()
        {
            // RequestLoggingSubstring is read straight from appSettings, so this filter receives
            // null when the key is not configured.
            return new RequestSubstringFilter(LogSettings.RequestLoggingSubstring, GeoStreamLogHandlers.CreateFileLogger("geostreamRequests.log"));
        }
        static ILogger CreateWmsLog()
        {
            return GeoStreamLogHandlers.CreateFileLogger("wms.log");
        }
        static ILogger CreateGeocodingLog()
        {
            return GeoStreamLogHandlers.CreateFileLogger("geocoding.log");
        }
        static ILogger CreateLiveStatsLog()
        {
            return GeoStreamLogHandlers.CreateFileLogger("liveStats.log");
        }

        /// <summary>
        /// Each field wraps one factory above, and the hooks reach loggers only through Value.
        /// Several hooks read the same field: exceptionLog feeds five of the six hooks, while
        /// geoStreamLog and geocodingLog each feed two.
        /// </summary>
        LazyValue<ILogger> geoStreamLog = new LazyValue<ILogger>(CreateGeoStreamLog);
        LazyValue<ILogger> exceptionLog = new LazyValue<ILogger>(CreateExceptionLog);
        LazyValue<ILogger> failedGeocodeLog = new LazyValue<ILogger>(CreateFailedGeocodeLog);

        LazyValue<ILogger> allRequestsLog = new LazyValue<ILogger>(CreateAllRequestsLog);

        LazyValue<ILogger> requestLog = new LazyValue<ILogger>(CreateRequestLog);

        LazyValue<ILogger> wmsLog = new LazyValue<ILogger>(CreateWmsLog);

        LazyValue<ILogger> geocodingLog = new LazyValue<ILogger>(CreateGeocodingLog);

        LazyValue<ILogger> liveStatsLog = new LazyValue<ILogger>(CreateLiveStatsLog);

        protected override void HookUpGeoStreamLogHandler(EventLogger geoStreamEventLogger)
        {
            HookUpLogHandlers(geoStreamEventLogger,
                              geoStreamLog.Value,
                              exceptionLog.Value
                              );
        }

        protected override void HookUpFailedGeoCodeLogHandler(EventLogger failedGeoCodeEventLogger)
        {
            // Failed-geocode events go to the general GeoStream log and the geocoding log as well
            // as their own file.
            HookUpLogHandlers(failedGeoCodeEventLogger,
                              geoStreamLog.Value,
                              exceptionLog.Value,
                              failedGeocodeLog.Value,
                              geocodingLog.Value
                              );
        }
        protected override void HookUpRequestLogHandler(EventLogger requestEventLogger)
        {
            HookUpLogHandlers(requestEventLogger,
                              exceptionLog.Value,
                              allRequestsLog.Value,
                              requestLog.Value
                              );
        }
        protected override void HookUpWMSLogHandler(EventLogger wmsEventLogger)
        {
            HookUpLogHandlers(wmsEventLogger,
                              exceptionLog.Value,
                              wmsLog.Value
                              );
        }
        protected override void HookUpGeocodingLogHandler(EventLogger geocodingEventLogger)
        {
            HookUpLogHandlers(geocodingEventLogger,
                              exceptionLog.Value,
                              geocodingLog.Value
                              );
        }
        protected override void HookUpLiveStatsLogHandler(EventLogger liveStatsEventLogger)
        {
            // Live-stats events are the only ones not also sent to the exception log.
            HookUpLogHandlers(liveStatsEventLogger,
                              liveStatsLog.Value
                              );
        }





        static ILogger CreateFileLogger(string fileName)
        {
            float logFileMaxSizeMb = LogSettings.LogFileMaxSizeMb,
                  oldLogFilesMaxSizeMb = LogSettings.OldLogFilesMaxSizeMb;
            bool verboseLogging = LogSettings.VerboseLogging;
            // The size-limited constructor is used only when both limits are positive. For
            // example, LogFileMaxSizeMB=10 with OldLogFilesMaxSizeMB missing gives -1 for the
            // second limit, so the two-argument constructor is chosen.
            if (LogSettings.LogFileMaxSizeMb > 0 && LogSettings.OldLogFilesMaxSizeMb > 0)
            {
                return new FileLogger(Path.Combine(GeoStreamSettings.LogsDirectory, fileName), logFileMaxSizeMb, oldLogFilesMaxSizeMb, verboseLogging);
            }
            else
            {
                return new FileLogger(Path.Combine(GeoStreamSettings.LogsDirectory, fileName), verboseLogging);
            }
        }
    }
}
