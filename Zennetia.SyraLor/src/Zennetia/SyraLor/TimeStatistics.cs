/*
 * Turns raw per-block native timings into grouped statistics. The constructor buckets each
 * measurement by its line number, creating one BlockTimeStatistics per distinct line, and each
 * bucket keeps its BlockTimeMeasurement copies in arrival order. GetPerStageStatistics regroups
 * the same measurement objects by rendering stage instead of by line. ToString prints the per-line
 * mean query, filter and render times computed by BlockTimeStatistics.Mean.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Mapping;
using System.Text;

namespace Zennetia.SyraLor
{
	[Serializable]
    public class TimeStatistics
    {
        private Dictionary<int, BlockTimeStatistics> blockTimeStatistics;

        #region Constructor

        /// <summary>
        /// Measurements with the same LineNo are merged into one entry, so every entry holds at
        /// least one measurement. A null list throws when enumerated.
        /// </summary>
        internal TimeStatistics(List<NativeBlockTimeMeasurement> nativeMeasurements)
        {
            this.blockTimeStatistics = new Dictionary<int, BlockTimeStatistics>();
            foreach (NativeBlockTimeMeasurement measurement in nativeMeasurements)
            {
                if (!this.blockTimeStatistics.ContainsKey(measurement.LineNo))
                {
                    this.blockTimeStatistics[measurement.LineNo] = new BlockTimeStatistics();
                }
                this.blockTimeStatistics[measurement.LineNo].AddMeasurement(new BlockTimeMeasurement(measurement));
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Returns the internal dictionary itself, so changes made by callers alter what ToString
        /// and GetPerStageStatistics see.
        /// </summary>
        public Dictionary<int, BlockTimeStatistics> BlockTimeStatistics
        {
            get { return this.blockTimeStatistics; }
        }

        /// <summary>
        /// Builds a new dictionary on each call, but the lists hold the same measurement objects as
        /// the per-line buckets. Stages with no measurements get no key.
        /// </summary>
        public Dictionary<RenderingStage, List<BlockTimeMeasurement>> GetPerStageStatistics()
        {
            Dictionary<RenderingStage, List<BlockTimeMeasurement>> perStageStatistics =
                new Dictionary<RenderingStage, List<BlockTimeMeasurement>>();

            foreach(var lineMeasurements in this.blockTimeStatistics)
            {
                foreach (var measurement in lineMeasurements.Value.Measurements)
                {
                    if(!perStageStatistics.ContainsKey(measurement.RenderStage))
                    {
                        perStageStatistics[measurement.RenderStage] = new List<BlockTimeMeasurement>();
                    }
                    perStageStatistics[measurement.RenderStage].Add(measurement);
                }
            }
            return perStageStatistics;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // AppendFormat adds no line break, so the first "Measurements for line" heading
            // follows this text on the same line.
            sb.AppendFormat("Rendering times:");
            foreach (KeyValuePair<int, BlockTimeStatistics> lineStatistics in blockTimeStatistics)
            {
                sb.AppendLine("Measurements for line " + lineStatistics.Key + ":");
                // Relies on each line holding at least one measurement, which Mean needs to avoid
                // dividing by zero.
                BlockTimeMeasurement lineMeasurements = lineStatistics.Value.Mean;
                sb.AppendLine("QUERY: " + lineMeasurements.QueryTime);
                sb.AppendLine("FILTER: " + lineMeasurements.FilterTime);
                sb.AppendLine("RENDER: " + lineMeasurements.RenderTime);
            }
            return sb.ToString();
        }

        #endregion
    }

	[Serializable]
    public class BlockTimeMeasurement
    {
        private uint _queryTime;
        private uint _filterTime;
        private uint _renderTime;
        private RenderingStage _renderStage;

        #region Constructor
        internal BlockTimeMeasurement(RenderingStage renderStage, uint queryTime, uint filterTime, uint renderTime)
        {
            this._queryTime = queryTime;
            this._filterTime = filterTime;
            this._renderTime = renderTime;
            this._renderStage = renderStage;
        }

        internal BlockTimeMeasurement(NativeBlockTimeMeasurement measurement)
        {
            this._queryTime = measurement.QueryTime;
            this._filterTime = measurement.FilterTime;
            this._renderTime = measurement.RenderTime;
            this._renderStage = measurement.Stage;
        }
        #endregion
        #region Public members

        public uint QueryTime
        {
            get { return this._queryTime; }
        }

        public uint FilterTime
        {
            get { return this._filterTime; }
        }

        public uint RenderTime
        {
            get { return this._renderTime; }
        }

        public RenderingStage RenderStage
        {
            get { return this._renderStage; }
        }
        #endregion
    }
	[Serializable]
    public class BlockTimeStatistics
    {
        private List<BlockTimeMeasurement> _measurements = new List<BlockTimeMeasurement>();

        #region Constructor
        public BlockTimeStatistics() { }
        #endregion
        #region Public members

        /// <summary>
        /// Returns the live list, not a copy. Clearing it makes Mean throw on its next use.
        /// </summary>
        public List<BlockTimeMeasurement> Measurements
        {
            get { return this._measurements; }
        }

        /// <summary>
        /// Averages each time field with integer division, so the fractions are dropped: times 3, 4
        /// and 4 give a mean of 3. The sums are uint, so totals past uint.MaxValue wrap, or throw
        /// under checked arithmetic. An empty list throws DivideByZeroException, so
        /// RenderingStage.Unknown is never returned.
        /// </summary>
        public BlockTimeMeasurement Mean
        {
            get
            {
                uint queryTime = 0;
                uint filterTime = 0;
                uint renderTime = 0;
                RenderingStage renderStage = RenderingStage.Unknown;
                foreach(BlockTimeMeasurement measurement in this._measurements)
                {
                    queryTime += measurement.QueryTime;
                    filterTime += measurement.FilterTime;
                    renderTime += measurement.RenderTime;
                    // The result's stage is simply the stage of the last measurement, even when
                    // the measurements come from mixed stages.
                    renderStage = measurement.RenderStage;
                }
                return new BlockTimeMeasurement(
                    renderStage,
                    queryTime / (uint)_measurements.Count,
                    filterTime / (uint)_measurements.Count,
                    renderTime / (uint)_measurements.Count);
            }
        }

        #endregion
        #region Private methods
        internal void AddMeasurement(BlockTimeMeasurement m)
        {
            this._measurements.Add(m);
        }
        #endregion
    }
}
