using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// BELREVIO specific implementation of neutral interface <see cref="IPositionalRequestHandler"/>
    /// used to determine the neighbourhood between intersections and nodes
    /// </summary>
    public class PositionalRequestHandler : IPositionalRequestHandler
    {
        /// <summary>
        /// Calculates the nearest intersection from a set of intersections defined
        /// by the called intersection.
        /// </summary>
        /// <param name="toCheck">The originating intersection to search it's neighbour for</param>
        /// <param name="neighbours">Set of possibly close intersections</param>
        /// <returns></returns>
        public IIntersection GetNearestNeighbourOf(IIntersection toCheck, IEnumerable<IIntersection> neighbours, double maxDistance)
        {
            // Starts at the maximum so that the first candidate within range always becomes the
            // nearest.
            double shortestDistance = Double.MaxValue;
            double currentDistance = 0;

            IIntersection nearest = null;
            LatLon toCheckPos = new LatLon(toCheck.Latitude, toCheck.Longitude);

            foreach (var intersection in neighbours)
            {
                LatLon neighbourPos = new LatLon(intersection.Latitude, intersection.Longitude);
                // QuickDistanceTo is an approximation, which is fine for comparing candidates that
                // lie close together.
                currentDistance = toCheckPos.QuickDistanceTo(neighbourPos, DistanceUnit.METERS);
                // Candidates farther than maxDistance never count, so the result is null if none
                // is close enough or the set is empty. On equal distances the earlier candidate
                // wins.
                if (currentDistance <= maxDistance && currentDistance < shortestDistance)
                {
                    shortestDistance = currentDistance;
                    nearest = intersection;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Returns distance between two positional objects in meters
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public double DistanceTo(INode from, INode to)
        {
            LatLon one = new LatLon(from.Latitude, from.Longitude);
            LatLon two = new LatLon(to.Latitude, to.Longitude);

            return one.QuickDistanceTo(two, DistanceUnit.METERS);
        }

        public double EarthRadius
        {
            // Equatorial radius in metres as used by WGS84.
            get { return Zalnetec.Library.Constants.EARTH_RADIUS; }
        }
    }
}
