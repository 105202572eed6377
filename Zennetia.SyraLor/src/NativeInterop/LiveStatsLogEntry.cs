/*
 * Wraps the current LiveStats snapshot as an Info log entry with an empty message, so its body and
 * named properties carry the statistics.
 */
#region
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Server;
#endregion
namespace NativeInterop
{
    internal class LiveStatsLogEntry : LogEntry
    {
        internal LiveStatsLogEntry()
            : base(LogType.Info)
        {
            Message = string.Empty;
        }
        /// <summary>
        /// Reads LiveStats afresh on each access rather than storing a copy.
        /// </summary>
        public override List<Pair<string, object>> NamedProperties
        {
            get { return LiveStats.GetContentAsProperties(); }
        }
        protected override string GetLogBody()
        {
            return LiveStats.GetContent();
        }
    }
}
