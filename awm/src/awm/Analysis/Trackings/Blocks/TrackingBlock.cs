using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Analysis.Trackings.Blocks
{
    /// <summary>
    /// Represents a group of successive <code>TrackingWaypoints</code> that belongs to the same <code>BlockType</code>.
    /// It keeps track of the distance traveled and the duration between the first and last waypoint basically.
    /// </summary>
    public class TrackingBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrackingBlock"/> class.
        /// </summary>
        public TrackingBlock()
        {
            // A new block starts empty and has the Unknown type.
            Sequence = new List<TrackingWaypoint>();
            Type = TrackingBlockType.Unknown;
        }

        /// <summary>
        /// Gets or sets the distance traveled in miles.
        /// </summary>
        /// <value>
        /// The distance.
        /// </value>
        public double Distance
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the duration of this block.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public TimeSpan Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of this block.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public TrackingBlockType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sequence, that belongs to this block type.
        /// </summary>
        /// <value>
        /// The sequence.
        /// </value>
        public List<TrackingWaypoint> Sequence
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Distance is stored in miles but is labelled "km" here; Math.Round(x, 2) gives for
            // example 3.14159 -> "3.14".
            if (Type != null)
                return String.Format("{0}: {1} km {2}", Type.ToString(), Math.Round(Distance, 2).ToInvariantString(), Duration.ToString());
            else
                return "Unbekannter Blocktyp";
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="TrackingBlock"/>s. 
    /// </summary>
    public class TrackingBlockSet : IEnumerable<TrackingBlock>
    {
        /// <summary>
        /// List of blocks within this set.
        /// </summary>
        private IList<TrackingBlock> blocks = new List<TrackingBlock>();


        /// <summary>
        /// Splits a tracking into runs of consecutive waypoints that share a block type. For
        /// example, the types A A B A give three blocks: [A A], [B], [A]. The same type can
        /// therefore appear in more than one block.
        /// </summary>
        public static TrackingBlockSet From(zalnetec.awm.Transport.Trackings.Tracking track)
        {
            TrackingBlockSet set = new TrackingBlockSet();
            TrackingBlock block = null;

            for (int index = 0; index < track.Count; index++)
            {
                // The first waypoint only creates the block; the equality check below then adds
                // the waypoint to it.
                if (block == null)
                {
                    block = new TrackingBlock();
                    block.Type = track[index].BlockType;
                }

                if (block.Type != track[index].BlockType)
                {
                    // A change of type closes the current block and starts a new block that
                    // already contains the current waypoint.
                    set.blocks.Add(block);
                    block = new TrackingBlock();
                    block.Type = track[index].BlockType;
                    block.Sequence.Add(track[index]);
                }
                else
                {
                    block.Sequence.Add(track[index]);
                }
            }

            // The last block is never closed by a change of type, so it is added here. An empty
            // tracking yields an empty set.
            if (block != null && block.Sequence.Count > 0)
            {
                set.Add(block);
            }

            return set;
        }

        /// <summary>
        /// Calculates the distance of every traveled <code>TrackingBlock</code>. If the block contains
        /// only one waypoint, the distance is set to zero.
        /// This method is also including the distance between blocks.
        /// The calculated distance is a straight line between two waypoints and does not consider
        /// the altitude of the waypoints by default.
        /// </summary>
        public void CalculateDistances(bool considerAltitude = false)
        {
            for (int loop = 0; loop < this.Count; loop++)

            {
                // The gap to the next block's first waypoint is added to this block's distance, so
                // summing all blocks covers the whole path and leaves no gap at the boundaries.
                this[loop].Distance = 0.0;

                if (this[loop].Sequence.Count > 0)
                {
                    this[loop].Distance = this[loop].Sequence.Distance(DistanceUnit.Mile, considerAltitude);
                }

                if (loop < this.Count - 1 && this[loop + 1].Sequence.Count > 0)
                {
                    if (!considerAltitude)
                    {
                        // The crossing distance is the straight line from this block's last point
                        // to the next block's first point.
                        this[loop].Distance += this[loop].Sequence.Last().Position.DistanceTo(this[loop + 1].Sequence.First().Position, DistanceUnit.Mile);

                    }
                    else
                    {
                        // In altitude mode, both boundary points must have an altitude, or an
                        // exception is thrown.
                        if (this[loop].Sequence.Last().Altitude == null || this[loop + 1].Sequence.First().Altitude == null)
                        {
                            throw new Exception("Die Distanz unter Berücksichtigung der Höhendaten konnte nicht berechnet werden, da mindestens eine Höheangabe nicht gesetzt ist.");
                        }

                        var distance = this[loop].Sequence.Last().Position.DistanceTo(this[loop + 1].Sequence.First().Position, DistanceUnit.Mile);
                        var altitudeDistance = Math.Abs(this[loop].Sequence.Last().Altitude.Value - this[loop + 1].Sequence.First().Altitude.Value);
                        // Altitudes are in metres and are converted to miles before the
                        // Pythagorean sum. For example, a horizontal distance of 1 mile with a
                        // height difference of 1609.344 m (1 mile) gives about 1.414 miles.
                        altitudeDistance = MathUtil.ConvertUnits(altitudeDistance, DistanceUnit.Meter, DistanceUnit.Mile);

                        this[loop].Distance += Math.Sqrt(Math.Pow(distance,2) + Math.Pow(altitudeDistance, 2));
                    }                   
                }
            }
        }

        /// <summary>
        /// Calculates the duration of every traveled <code>TrackingBlock</code>.
        /// This method is also including the transition from this to the preceding
        /// <code>TrackingBlock</code>.
        /// </summary>
        public void CalculateDurations()
        {
            for (int loop = 0; loop < this.Count; loop++)
            {
                // Like the distances, each block's duration includes the time gap up to the next
                // block's first waypoint, so the durations add up to the tracking's total time.
                // The last block has no gap added.
                this[loop].Duration = new TimeSpan(0);

                if (this[loop].Sequence.Count > 0)
                {
                    // A block with only one waypoint gets a duration of zero, apart from the gap
                    // to the next block.
                    this[loop].Duration = TimeSpan.FromTicks(
                        this[loop].Sequence.Last().Time.Ticks - this[loop].Sequence.First().Time.Ticks);
                }

                if (loop < this.Count - 1 && this[loop + 1].Sequence.Count > 0)
                {
                    this[loop].Duration += TimeSpan.FromTicks((this[loop + 1].Sequence.First().Time - this[loop].Sequence.Last().Time).Ticks);
                }
            }
        }

        /// <summary>
        /// Converts the total distances of the trackings <code>TrackingBlock</code> to a
        /// <code>DistanceValues</code> representation.
        /// </summary>
        /// <param name="unit">The unit for calculating the total distances</param>
        /// <returns>The total distances for every type of <code>TrackingBlock</code></returns>
        public DistanceDurationValues ConvertToDistanceValues(DistanceUnit unit = DistanceUnit.Mile)
        {
            DistanceDurationValues values = new DistanceDurationValues();

            foreach (var block in this)
            {
                if (block.Type == TrackingBlockType.Approach)
                {
                    values.Approach += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.Collection)
                {
                    values.Collection += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.Connection)
                {
                    values.Connection += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.DumpDriving)
                {
                    values.DumpDriving += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.Dump)
                {
                    values.Dump += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.Return)
                {
                    values.Return += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.Break)
                {
                    values.Break += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
                else if (block.Type == TrackingBlockType.TourInterruption)
                {
                    values.TourInterruption += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
            }

            return values;
        }

        /// <summary>
        /// Converts the total duration of the trackings <code>TrackingBlock</code> to a
        /// <code>DistanceValues</code> representation. In this case the duration is not
        /// a time span but the total of hours of the block duration.
        /// </summary>
        /// <returns>The total duration in hours for every type of <code>TrackingBlock</code></returns>
        public DistanceDurationValues ConvertToDurationValues()
        {
            DistanceDurationValues values = new DistanceDurationValues();

            foreach (var block in this)
            {
                if (block.Type == TrackingBlockType.Approach)
                {
                    values.Approach += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.Collection)
                {
                    values.Collection += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.Connection)
                {
                    values.Connection += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.DumpDriving)
                {
                    values.DumpDriving += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.Dump)
                {
                    values.Dump += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.Return)
                {
                    values.Return += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.Break)
                {
                    values.Break += block.Duration.TotalHours;
                }
                else if (block.Type == TrackingBlockType.TourInterruption)
                {
                    values.TourInterruption += block.Duration.TotalHours;
                }
            }
            return values;
        }

        /// <summary>
        /// Gets the total duration only for biven block type of a trackings <code>TrackingBlock</code>.
        /// </summary>
        /// <param name="type">The specified block type to calculate the total duration of recording from.</param>
        /// <returns>The total duration of recording for the specified <code>TrackingBlockType</code>.</returns>
        public TimeSpan GetDuration(TrackingBlockType type)
        {
            TimeSpan duration = new TimeSpan(0);

            foreach (var block in blocks)
            {
                if (block.Type == type)
                {
                    duration = duration.Add(block.Duration);
                }
            }

            return duration;
        }

        /// <summary>
        /// Gets the overall distance traveled from the tracking <code>TrackingBlock</code>.
        /// </summary>
        /// <param name="unit">The <code>DistanceUnit</code> used for caluation of the distance.</param>
        /// <returns>The overall distance for the specified unit.</returns>
        public double GetDistance(DistanceUnit unit = DistanceUnit.Mile)
        {
            double distance = 0.0;

            foreach (var block in blocks)
            {
                distance += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
            }

            return distance;
        }
        /// <summary>
        /// Gets the distance traveled for a specific block type from the tracking <code>TrackingBlock</code>.
        /// </summary>
        /// <param name="type">The block type to calculate the traveled distance for</param>
        /// <param name="unit">The unit used for calculation of the total tiem.</param>
        /// <returns>The total distances for the <code>TrackingBlockType</code> in the specified unit.</returns>
        public double GetDistance(TrackingBlockType type, DistanceUnit unit = DistanceUnit.Mile)
        {
            double distance = 0.0;

            foreach (var block in blocks)
            {
                if (block.Type == type)
                {
                    distance += MathUtil.ConvertUnits(block.Distance, DistanceUnit.Mile, unit);
                }
            }

            return distance;
        }

        #region IEnumerable<T> Members
        /// <summary>
        /// Gets or sets the <see cref="TrackingBlock"/> at the specified index.
        /// </summary>
        /// <value></value>
        public TrackingBlock this[int index]
        {
            get
            {
                return blocks[index];
            }
            set
            {
                blocks[index] = value;
            }
        }

        /// <summary>
        /// Adds a new <see cref="TrackingBlock"/> into the set.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(TrackingBlock item)
        {
            blocks.Add(item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            blocks.Clear();
        }

        /// <summary>
        /// Gets the total number of <see cref="TrackingBlock" />s in this set.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                return blocks.Count;
            }
        }

        /// <summary>
        /// Removes the specified <see cref="TrackingBlock"/> from the set.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(TrackingBlock item)
        {
            return blocks.Remove(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the list of <see cref="TrackingBlock" />s.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<TrackingBlock> GetEnumerator()
        {
            return blocks.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return blocks.GetEnumerator();
        }
        #endregion
    }
}
