/*
 * Reads logging options from the application's appSettings, either directly through
 * ConfigurationManager or, for on/off flags, through GeoStreamSettings.IsConfigKeyTrue. The two
 * size limits are parsed and cached in static fields, with -1 standing for a missing or unparsable
 * value. GeoStreamLogHandlers.CreateFileLogger reads those limits to pick a FileLogger
 * constructor.
 */
using System.Configuration;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.GeoStream;

namespace NativeInterop
{
    /// <summary>
    /// Provides access to basic geostream configuration settings.
    /// </summary>
    internal static class LogSettings
    {
        public static string RequestLoggingSubstring
        {
            get
            {
                // The AppSettings indexer yields null when the key is absent.
                return ConfigurationManager.AppSettings["RequestLoggingSubstr"];
            }
        }


        public static bool GeoStreamLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("GeoStreamLogging"); }
        }

        public static bool ExceptionLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("ExceptionLogging"); }
        }

        public static bool HasFailedGeocodeLogFile
        {
            // Null and empty both count as no file configured.
            get { return !string.IsNullOrEmpty(FailedGeocodeLogFile); }
        }

        public static bool GeoStreamRequestLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("GeoStreamRequestLogging"); }
        }

        public static bool HasRequestLoggingSubstring
        {
            // Null and empty both count as no substring configured, so callers can test this
            // before filtering on RequestLoggingSubstring.
            get { return !string.IsNullOrEmpty(RequestLoggingSubstring); }
        }

        public static bool WmsLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("GeoStreamWMSLogging"); }
        }

        public static bool GeocodingLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("GeocodingLogging"); }
        }

        public static bool LiveStatsLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("LiveStatsLogging"); }
        }

        public static bool VerboseLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("VerboseLogging"); }
        }

        /// <summary>
        /// A value of 0 means not yet read, -1 means missing or unparsable, and any other value is
        /// the parsed setting in megabytes.
        /// </summary>
        private static float logFileMaxSizeMb;
        public static float LogFileMaxSizeMb
        {
            get
            {
                // A configured "0" parses back to 0 and is therefore looked up again on every
                // access. A failed parse such as "abc" stores -1, so that lookup is not repeated.
                if (logFileMaxSizeMb == 0)
                {
                    string config = ConfigurationManager.AppSettings["LogFileMaxSizeMB"];
                    if (!float.TryParse(config, out logFileMaxSizeMb))
                    {
                        logFileMaxSizeMb = -1;
                    }
                }
                return logFileMaxSizeMb;
            }
        }

        /// <summary>
        /// Cached with the same rules as logFileMaxSizeMb: 0 means not yet read and -1 means
        /// missing or unparsable.
        /// </summary>
        private static float oldLogFilesMaxSizeMb;
        public static float OldLogFilesMaxSizeMb
        {
            get
            {
                // TryParse writes 0 into the field on failure, so the -1 assignment below is what
                // stops a repeated lookup.
                if (oldLogFilesMaxSizeMb == 0)
                {
                    string config = ConfigurationManager.AppSettings["OldLogFilesMaxSizeMB"];
                    if (!float.TryParse(config, out oldLogFilesMaxSizeMb))
                    {
                        oldLogFilesMaxSizeMb = -1;
                    }
                }
                return oldLogFilesMaxSizeMb;
            }
        }

        public static string FailedGeocodeLogFile
        {
            get { return ConfigurationManager.AppSettings["FailedGeocodeLogFile"]; }
        }

    }
}
