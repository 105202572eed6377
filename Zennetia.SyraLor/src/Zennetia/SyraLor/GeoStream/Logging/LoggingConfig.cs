namespace Zennetia.SyraLor.GeoStream.Logging
{
    /// <summary>
    /// Holds logging options only; this class does no validation, so sizes may be zero or negative
    /// and strings may be null. Consumers must handle those values.
    /// </summary>
    public class LoggingConfig
    {
        #region Fields

        /// <summary>
        /// Stored in megabytes as a float, so fractional limits such as 0.5 (half a megabyte) can
        /// be expressed.
        /// </summary>
        private float _logFileMaxSizeMB;
        /// <summary>
        /// Applies to the archived files together, not to each one, and is separate from the
        /// current file's limit.
        /// </summary>
        private float _oldLogFilesMaxSizeMB;
        private bool _geoStreamLogging;
        private bool _exceptionLogging;
        private bool _verboseLogging;
        private string _logsDirectory;
        /// <summary>
        /// Null or empty here is passed through unchanged; how a consumer treats it decides whether
        /// all requests are logged.
        /// </summary>
        private string _requestLoggingSubstring;

        #endregion

        /// <summary>
        /// The maximum size of the current log file, after which we will close it
        /// and archive it off, starting a fresh log file.
        /// </summary>
        public float LogFileMaxSizeMB
        {
            get { return _logFileMaxSizeMB; }
            set { _logFileMaxSizeMB = value; }
        }

        /// <summary>
        /// The maximum size of old log files, after which we will delete old log
        /// files to stay at or under this number.
        /// </summary>
        public float OldLogFilesMaxSizeMB
        {
            get { return _oldLogFilesMaxSizeMB; }
            set { _oldLogFilesMaxSizeMB = value; }
        }

        /// <summary>
        /// Should basic log messages about GeoStream operation be tracked.
        /// </summary>
        public bool GeoStreamLogging
        {
            get { return _geoStreamLogging; }
            set { _geoStreamLogging = value; }
        }

        /// <summary>
        /// Should unhandled exceptions be logged.
        /// </summary>
        public bool ExceptionLogging
        {
            get { return _exceptionLogging; }
            set { _exceptionLogging = value; }
        }

        /// <summary>
        /// Should verbose messages about GeoStream operation be logged, including
        /// the content of requests and responses.
        /// </summary>
        public bool VerboseLogging
        {
            get { return _verboseLogging; }
            set { _verboseLogging = value; }
        }

        /// <summary>
        /// The folder in which log files should be placed, if set.
        /// </summary>
        public string LogsDirectory
        {
            get { return _logsDirectory; }
            set { _logsDirectory = value; }
        }

        /// <summary>
        /// A substring request name that must match for requests to be logged.
        /// </summary>
        public string RequestLoggingSubstring
        {
            get { return _requestLoggingSubstring; }
            set { _requestLoggingSubstring = value; }
        }
    }
}
