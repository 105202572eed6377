using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Traffic
{
    ///<summary>
    /// Routes taking into account traffic speeds.
    ///</summary>
    /// <exclude/>
    [JSONSerializable]
    public class TrafficRouting
    {
        /// <summary>
        /// Serialized with the object; the private constructor is there for deserialization.
        /// </summary>
        [Serialize] internal Traffic traffic;

        private TrafficRouting() { }

        ///<summary>
        /// Constructs a TrafficRouting object.
        ///</summary>
        ///<param name="traffic">The traffic object.</param>
        public TrafficRouting(Traffic traffic)
        {
            this.traffic = traffic;
        }

        /// <summary>
        /// Gets or sets the Traffic object to base traffic speeds on.
        /// </summary>
        public Traffic Traffic
        {
            get { return traffic; }
            set { traffic = value; }
        }

        /// <summary>
        /// Given a Directions object, return the time at which it ends.
        /// </summary>
        /// <param name="dir">Directions object.</param>
        /// <param name="startTime">Time departed from start.</param>
        /// <returns>Time arrive at end.</returns>
        public DateTime RecalculateRouteTime(Directions dir, DateTime startTime)
        {
            DateTime retTime = startTime;
            // With no traffic set, the start time is returned unchanged.
            if (traffic != null)
            {
                DirectionLink startLink = dir.m_Start;
                retTime = RetimeRouteFromLink(retTime, startLink);
            }
            return retTime;
        }

        /// <summary>
        /// Given a Directions object and current position, return the time it will take
        /// to reach the end.
        /// </summary>
        /// <param name="dir">Directions object.</param>
        /// <param name="curPos">Current posotions along route.</param>
        /// <param name="startTime">Assumed time to have arrived at current position.</param>
        /// <returns>Time till arrival at end.</returns>
        public DateTime RecalculateRouteTime(Directions dir, LatLon curPos, DateTime startTime)
        {
            DateTime retTime = startTime;
            if (traffic != null)
            {
                DirectionLink startLink = dir.m_Start;
                DirectionLink curLink = dir.m_Start;

                // distance from curPos to start.
                double lastDist = Double.MaxValue;
                double bestDist = Double.MaxValue; // smallest found distance.

                // Distance in the units returned by MathUtil.Distance; a link within this distance
                // of curPos counts as being on the route.
                const double epsilon = 100.0;

                int segLinkStart;
                lastDist = MathUtil.Distance(curLink.points, out segLinkStart, curPos);

                // Advance to the first link within a small epsilon.
                while (lastDist > epsilon && curLink != null)
                {
                    AdvanceLink(curPos, ref startLink, ref curLink, ref lastDist, ref bestDist);
                }

                // Advance until distance begins to increase.
                if (curLink != null)
                {
                    // Keeps stepping while links stay near, so startLink ends up as the nearest
                    // link in the run of close links.
                    while (lastDist < epsilon && curLink != null)
                    {
                        AdvanceLink(curPos, ref startLink, ref curLink, ref lastDist, ref bestDist);
                    }
                }

                retTime = RetimeRouteFromLink(retTime, startLink);
            }
            return retTime;
        }
        private static void AdvanceLink(LatLon curPos, ref DirectionLink startLink, ref DirectionLink curLink,
            ref double lastDist, ref double bestDist)
        {
            // startLink only changes when a strictly closer link is found; lastDist is for the
            // link being left, before curLink moves on.
            if (lastDist < bestDist)
            {
                bestDist = lastDist;
                startLink = curLink;
            }
            curLink = curLink.Next;
            if (curLink != null)
            {
                int segLinkStart;
                lastDist = MathUtil.Distance(curLink.points, out segLinkStart, curPos);
            }
        }

        /// <summary>
        /// endTime goes in as the departure time and comes back as the arrival time after walking
        /// every link from startLink to the end.
        /// </summary>
        private DateTime RetimeRouteFromLink(DateTime endTime, DirectionLink startLink)
        {
            var curLink = startLink;

            uint prevTime = 0;

            while (curLink != null)
            {
                Double trafSpeed = -1;

                var streetLink = curLink.SourceLink;
                var linkId = streetLink.LinkId;

                // Link times are cumulative in hundredths of a second, so the difference from the
                // previous link gives this link's own seconds. Example: 1500 - 1200 gives 3.0 s.
                var timeTaken = (curLink.Time - prevTime) / 100.0;

                if (!(curLink is WayPointLink))
                {
                    TimeZone? tz = TimeZone.GetTimeZone((int)streetLink.Street.file, streetLink.TimeZone);
                    trafSpeed = traffic.GetSpeedInt(null, linkId, endTime, tz, streetLink.Flags.SPEED_UNITS, streetLink.TrafficDirection);
                    // For street links this replaces the cumulative estimate with distance*2
                    // divided by the implied limit in metres per second.
                    timeTaken = (streetLink.distance * 2) /
                                            MathUtil.ConvertUnits(streetLink.Flags.ImpliedSpeedLimit,
                        streetLink.Flags.SPEED_UNITS, SpeedUnit.MetersPerSecond);
                }
                // A return of -1 means no traffic speed was found, so the time is not scaled.
                if (trafSpeed == -1)
                {
                    endTime = endTime.AddSeconds(timeTaken);
                }
                else
                {
                    // The time is stretched by limit/traffic speed. Example: a 60 limit at 30
                    // traffic speed doubles the time.
                    endTime = endTime.AddSeconds(timeTaken * streetLink.Flags.ImpliedSpeedLimit
                        / trafSpeed);
                }

                if (curLink is WayPointLink)
                {
                    // Waypoint links reset the cumulative base, so the next link's time is counted
                    // from zero.
                    prevTime = 0;
                }
                else
                {
                    prevTime = curLink.Time;
                }

                curLink = curLink.Next;

            }
            return endTime;
        }

        /// <summary>
        /// This function adds traffic to this RoutingStrategy.
        /// To remove traffic per Routing call pass null in place of of the traffic object.
        /// </summary>
        public void setUpRouteStrategy(RoutingStrategy strat)
        {
            strat.Traffic = this;
        }

        /// <summary>
        /// This function removes traffic from this RoutingStrategy.
        /// To remove traffic per Routing call pass null in place of of the traffic object.
        /// </summary>
        public static void RemoveTrafficFromRouteStrategy(RoutingStrategy strat)
        {
            strat.Traffic = null;
        }
    }
}
