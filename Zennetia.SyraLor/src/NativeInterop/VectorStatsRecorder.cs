/*
 * Implements every recording, lifecycle and flush hook of RequestStatsRecorder with an empty body,
 * so a caller can drive the usual sequence of Start, Record, Complete and Flush calls on this
 * recorder and nothing is kept or written.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    /// <summary>
    /// Stats recorder for vector tiles that discards all measurements.
    /// </summary>
    internal class VectorStatsRecorder : RequestStatsRecorder
    {
        /// <summary>
        /// Tells the base recorder it handles TileType.Vector; that is the only state this class
        /// sets.
        /// </summary>
        internal VectorStatsRecorder() : base(TileType.Vector)
        {
        }

        public override void RecordRequestTime(TimeSpan elapsed)
        {
        }

        public override void RecordCacheResult(TimeSpan elapsed, bool hit)
        {
        }

        public override void RecordTileSent()
        {
        }

        public override void Reset()
        {
        }

        public override void RecordError()
        {
        }

        public override void Complete()
        {
        }

        public override void Start()
        {
        }

        public override void Flush()
        {
        }

        public override void RecordSuccess()
        {
        }

        public override void RecordRenderTime(TimeSpan duration)
        {
        }

        public override void RecordEncodeTime(TimeSpan duration)
        {
        }

        public override void RecordSendTime(TimeSpan elapsed)
        {
        }
    }
}
