/*
 * Collects log entries into a list from either the static Log.LogEvent or a given EventLogger, and
 * stops collecting on Dispose.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.Diagnostics
{
    public class CaptureLog : System.IDisposable
    {
        private LogEventHandler handler;
        private List<LogEntry> entries;
        private EventLogger logger;
        public CaptureLog()
        {
            this.entries = new List<LogEntry>();
            this.handler = new LogEventHandler(this.OnLogEvent);
            // The static event holds this handler, which keeps the capture reachable and recording
            // until Dispose removes it.
            Log.LogEvent += this.handler;
        }

        internal CaptureLog(EventLogger logger)
        {
            this.entries = new List<LogEntry>();
            this.handler = new LogEventHandler(this.OnLoggerEvent);
            this.logger = logger;
            logger.LogEvent += this.handler;
        }

        public IList<LogEntry> Entries {
            get {
                return this.entries;
            }
        }

        /// <summary>
        /// Removes the handler from the static event and from the logger, if one was given; entries
        /// already captured stay in the list.
        /// </summary>
        public void Dispose()
        {
            Log.LogEvent -= this.handler;
            if (this.logger != null)
            {
                this.logger.LogEvent -= this.handler;
            }
        }

        private void OnLogEvent(LogEntry entry)
        {
            // Entries are added on whatever thread raises the event, with no locking.
            this.entries.Add(entry);
        }

        private void OnLoggerEvent(LogEntry entry)
        {
            this.entries.Add(entry);
        }
    }
}
