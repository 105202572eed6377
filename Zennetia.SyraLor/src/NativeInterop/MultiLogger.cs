/*
 * Forwards each log entry to every logger in a list, and builds request-scoped copies of itself
 * from each child's WithRequest.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
    internal class MultiLogger : AbstractLogger
    {
        private List<ILogger> loggers;
        internal MultiLogger(params ILogger[] targets)
        {
            Loggers = new List<ILogger>(targets);
        }

        public List<ILogger> Loggers {
            get {
                return loggers;
            }
            private set {
                loggers = value;
            }
        }

        public override void WriteEntry(LogEntry entry)
        {
            // Loggers are called in list order; an exception from one stops the rest.
            foreach (var logger in Loggers) {
                logger.WriteEntry(entry);
            }
        }

        public override ILogger WithRequest(string requestId, RequestStringDelegate req)
        {
            // All children share one LazyValue over req and read its Value rather than calling req
            // directly.
            var request = new LazyValue<string>(() => req());
            RequestStringDelegate requester = () => request.Value;
            return new MultiLogger(Loggers.ConvertAll<ILogger>(logger => logger.WithRequest(requestId, requester)).ToArray());
        }
    }
}
