/*
 * Defines the key, result and entry types for a cache of route cost rows. A key pairs a source row
 * index with a time, where RouteCostCache.NoTime marks a traffic-free row. A MatrixRow carries
 * per-destination costs and times. A CacheEntry holds a row until it is filled and signals waiting
 * threads through its event.
 */
using System;
using Zennetia.SyraLor.Routing;
using System.Threading;

namespace NativeInterop
{
    internal class CostCacheKey
    {
        internal CostCacheKey(int row, DateTime time)
        {
            Row = row;
            Time = time;
        }

        /// <summary>
        /// Builds the key for the traffic-free row of a source index; it is equal to a key built
        /// with NoTime passed explicitly.
        /// </summary>
        internal CostCacheKey(int row)
        {
            Row = row;
            Time = RouteCostCache.NoTime;
        }

        int row;
        DateTime time;
        internal int Row
        {
            get
            {
                return row;
            }
            set
            {
                row = value;
            }
        }
        internal DateTime Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }
        /// <summary>
        /// CostWorker reads this to choose a timed calculation (Ascending) or a traffic-free one
        /// (Descending).
        /// </summary>
        internal SortOrder Mode
        {
            get
            {
                if (Time == RouteCostCache.NoTime)
                {
                    return SortOrder.Descending;
                }

                return SortOrder.Ascending;
            }
        }

        /// <summary>
        /// Combines both fields, so keys that Equals treats as equal, with the same Row and Time,
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Row.GetHashCode() * 7 + Time.GetHashCode() * 13;
        }

        public override bool Equals(object obj)
        {                
            CostCacheKey other = (CostCacheKey)obj;
            return other.Time == Time && other.Row == Row;
        }

        public override string ToString()
        {
            return String.Format("Row: {0}, Time: {1}", Row, Time);
        }
    }

    internal class MatrixRow
    {
        internal double[] costs;
        internal double[] times;
    }

    internal class CacheEntry
    {
        private MatrixRow row;
        /// <summary>
        /// Starts unsignaled; because it resets manually, once it is set every current and later
        /// waiter passes.
        /// </summary>
        private ManualResetEvent ready = new ManualResetEvent(false);

        internal MatrixRow Row
        {
            get
            {
                return row;
            }
            set
            {
                row = value;
            }
        }

        internal ManualResetEvent Ready
        {
            get
            {
                return ready;
            }
        }
    }
}
