/*
 * Holds the outcome of route optimization as stops with arrival times. Each OptimizedStop stores
 * only its stop and arrival time. Violation, waiting time, delay and leaving time are recomputed
 * from the stop's time window on every read, through the tour's window check. OptimizeResult hands
 * out a copy of its stop array and can filter the stops that break their window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [Serializable]
    [JSONSerializable]
    public class OptimizedStop
    {
        [Serialize]
        RouteStop m_RouteStop;
        [Serialize]
        DateTime m_ArrivalTime;

        internal OptimizedStop(RouteStop stop, DateTime ArrivalTime)
        {
            m_RouteStop = stop;
            m_ArrivalTime = ArrivalTime;
        }

        internal OptimizedStop()
        {
        }


        [Serialize]
        public RouteStop RouteStop
        {
            get { return m_RouteStop; }
        }

        public DateTime ArrivalTime
        {
            get { return m_ArrivalTime; }
        }

        public DateTime LeavingTime
        {
            get
            {
                // Arrival plus any wait for the window to open plus the time spent at the stop.
                // Example: arriving 20 minutes early at a 15-minute stop gives a leaving time 35
                // minutes after arrival.
                return m_ArrivalTime + TimeWaiting + RouteStop.TimeSpentAtStop;
            }
        }

        public TimeSpan TimeWaiting
        {
            get
            {
                // Waiting applies only to early arrivals and lasts until WindowStart; every other
                // case gives zero.
                if (Violation == RouteStopWindowViolation.TooEarly)
                    return m_RouteStop.WindowStart - this.ArrivalTime;
                return new TimeSpan();
            }
        }

        public TimeSpan TimeDelay
        {
            get
            {
                // Delay applies only to late arrivals. A break with a fixed start time is measured
                // from WindowStart, and every other stop from WindowEnd.
                if (Violation == RouteStopWindowViolation.TooLate)
                {
                    //modification of logic for breaks that are a unqiue stop type in optimization
                    if (m_RouteStop is Break && ((Break)m_RouteStop).StartTimeIsFixed)
                        return this.ArrivalTime - m_RouteStop.WindowStart;
                    else
                        return this.ArrivalTime - m_RouteStop.WindowEnd;
                }
                return new TimeSpan();
            }
        }

        public RouteStopWindowViolation Violation
        {
            get
            {
                // Evaluated on every read, so it follows later changes to the stop's window.
                return NativeInterop.RouteOptimizer.Tour.CheckWindow(m_RouteStop, this.m_ArrivalTime);
            }
        }
    }

    [JSONSerializable]
    public class OptimizeResult
    {
        /// <summary>
        /// One day past DateTime's default value; any earlier time counts as invalid, including
        /// default(DateTime).
        /// </summary>
        private static readonly DateTime validTimeThreshold = new DateTime() + new TimeSpan(24, 0, 0);
        public static bool IsTimeValid(DateTime time)
        {
            if (time < validTimeThreshold)
                return false;

            return true;
        }
        [Serialize]
        internal OptimizedStop[] m_stops;

        internal OptimizeResult(OptimizedStop[] stops)
        {
            m_stops = stops;
        }
        internal OptimizeResult()
        {

        }

        /// <summary>
        /// Gets the results of optimization.
        /// </summary>
        public OptimizedStop[] GetStops()
        {
            // Clone copies only the array, so callers may reorder it, but they share the
            // OptimizedStop objects.
            return (OptimizedStop[])m_stops.Clone();
        }

        /// <summary>
        /// Gets the stops that have violations
        /// </summary>
        /// <returns>Array of OptimizedStop</returns>
        public OptimizedStop[] GetViolatedStops()
        {
            List<OptimizedStop> stops = new List<OptimizedStop>();
            // Keeps the original order, and each stop's Violation is recomputed during the scan.
            foreach (OptimizedStop stop in m_stops)
            {
                if (stop.Violation != RouteStopWindowViolation.None)
                    stops.Add(stop);
            }
            return stops.ToArray();
        }
    }
}
