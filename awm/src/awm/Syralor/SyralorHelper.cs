/*
 * Static helpers that connect coordinates from trackings and routes to the map library. They
 * reverse-geocode positions to get street names, countries and arc addresses, and they project
 * LatLon sequences onto map pixels, with options to thin the points, filter by visibility or split
 * them into visible blocks. They also search for the nearest vertex, segment or street link among
 * links queried by bounding box, and turn Directions results into PointRoute or Tracking objects.
 * GetStreetLinks and the StreetLink GetNearest build on GetDistanceToNearestSegment.
 * GetStreetName(IList) and UpdateAddressInformation build on GetAddressesInRange. Every pixel
 * conversion goes through map.LatLontoXY.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Data.Collections;
using Zalnetec.MapMatching;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace zalnetec.awm.Syralor
{
    public static class SyralorHelper
    {
        /// <summary>
        /// Reverse-geocodes with the course passed as heading and joins the street link's names,
        /// each followed by a space, so "Main" and "Street" give "Main Street " with a trailing
        /// space. An invalid position, a null address or a missing street link all give an empty
        /// string.
        /// </summary>
        public static string GetStreetName(LatLon position, double course)
        {
            if (position.IsValid)
            {
                var address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(position)
                {
                    Heading = course
                });
                if (address != null && address.StreetLink != null)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var name in address.StreetLink.Names)
                    {
                        sb.Append(name + " ");
                    }
                    return sb.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Substring tests run in a fixed order (Austria, Germany, France) and the first match
        /// wins, so an address containing both "Austria" and "Germany" yields Austria. With no
        /// match, defaultIfParseFails is returned, unless it is Country.Unknown, in which case the
        /// method throws. A null address throws on the first Contains call.
        /// </summary>
        public static Country ParseCountry(string address, Country defaultIfParseFails)
        {
            if (address.Contains("Austria") || address.Contains("Österreich"))
            {
                return Country.Austria;
            }
            else if (address.Contains("Germany") || address.Contains("Deutschland"))
            {
                return Country.Germany;
            }
            else if (address.Contains("France") || address.Contains("Frankreich"))
            {
                return Country.France;
            }
            else if (defaultIfParseFails == Country.Unknown)
            {
                throw new Exception("Country name could not be identified, please check SyralorHelper.ParseCountry");
            }
            return defaultIfParseFails;
        }

        public static RenderMode DefaultRenderMode = RenderMode.DbAccess;

        /// <summary>
        /// Density 1 keeps every coordinate, so the result has one pixel point per input
        /// coordinate.
        /// </summary>
        public static Point[] Convert(this IMap map, IReadOnlyCollection<LatLon> coordinates)
        {
            return Convert(map, coordinates, 1);
        }

        /// <summary>
        /// Thins the sequence by keeping the indices divisible by density plus the last index. For
        /// example, 11 points with density 3 keep indices 0, 3, 6, 9 and 10. A density of 0 is
        /// treated as 1 to avoid a modulo by zero.
        /// </summary>
        public static Point[] Convert(this IMap map, IReadOnlyCollection<IMapMatchingPoint> points, int density)
        {
            if (density == 0)
                density = 1;

            IList<System.Drawing.Point> l = new List<System.Drawing.Point>();
            int x = 0;
            int y = 0;
            int count = 0;
            int total = points.Count;

            foreach (var point in points)
            {
                //Check if within range / density modulu. If not, do not add point to final result.
                if (count % density == 0 || count == 0 || count == total - 1)
                {
                    map.LatLontoXY(out x, out y, point.Position);
                    l.Add(new System.Drawing.Point(x, y));
                }
                count++;
            }

            return l.ToArray();
        }

        /// <summary>
        /// Uses the same thinning rule as the IMapMatchingPoint overload, applied to raw
        /// coordinates.
        /// </summary>
        public static Point[] Convert(this IMap map, IReadOnlyCollection<LatLon> coordinates, int density)
        {
            if (density == 0)
                density = 1;

            IList<System.Drawing.Point> l = new List<System.Drawing.Point>();
            int x = 0;
            int y = 0;
            int count = 0;
            int total = coordinates.Count;

            foreach (var coordinate in coordinates)
            {
                //Check if within range / density modulu. If not, do not add point to final result.
                if (count % density == 0 || count == 0 ||  count == total - 1)
                {
                    map.LatLontoXY(out x, out y, coordinate);
                    l.Add(new System.Drawing.Point(x, y));
                }
                count++;
            }

            return l.ToArray();
        }


        /// <summary>
        /// Projects to integer pixels first, then offsets the result by the shift in pixels.
        /// </summary>
        public static Point Convert(this IMap map, LatLon position, int shiftX = 0, int shiftY = 0)
        {
            int x = 0;
            int y = 0;
            map.LatLontoXY(out x, out y, position);

            return new Point(x + shiftX, y + shiftY);
        }

        /// <summary>
        /// Goes through the integer projection, so the float result has no sub-pixel precision; the
        /// shifts are added afterwards.
        /// </summary>
        public static PointF ConvertF(this IMap map, LatLon position, int shiftX = 0, int shiftY = 0)
        {
            System.Drawing.Point pt = Convert(map, position);
            return new PointF((float)pt.X + (float)shiftX, (float)pt.Y + (float)shiftY);
        }

        /// <summary>
        /// Converts distance unit metric distance to pixels on the specified map view
        /// </summary>
        /// <param name="distance">The distance in the given unit</param>
        /// <param name="unit">The distance unit</param>
        /// <returns>The length in pixels</returns>
        public static int ConvertToPixel(this IMap map, double distance, DistanceUnit unit = DistanceUnit.Meter)
        {
            // Converts distance to meters so it matches the pixel size in meters.
            distance = MathUtil.ConvertUnitsInt(distance, unit, DistanceUnit.Meter);
            // The cast truncates toward zero: 25 m at a PixelSizeMeters of 2 gives 12.5, which is
            // returned as 12.
            return (int)(distance / map.PixelSizeMeters);
        }

        /// <summary>
        /// Visibility is tested only for the first coordinate. If it lies inside the map, every
        /// coordinate is projected, including later ones outside it; otherwise the result is empty.
        /// An empty input returns a zero-length array.
        /// </summary>
        public static Point[] ConvertIfAllVisible(this IMap map, IReadOnlyCollection<LatLon> coordinates)
		{
			var temp = new Point[coordinates.Count];
			int x = 0;
			int y = 0;
            int i = 0;
            var firstPoint = true;
            foreach (var c in coordinates)
            {
                // The firstPoint flag limits this check to the first iteration.
                if (!map.Contains(c) && firstPoint)
                {
                    //Do not wive back anything if the path is not visible (i.e. not within the map window - but only on start)
					return new Point[0] { };
                }
                map.LatLontoXY(out x, out y, c);
				temp[i] = new Point(x, y);
                firstPoint = false;
                i++;
            }
			return temp;
		}

        /// <summary>
        /// Projects every coordinate, but returns the projections only if at least one coordinate
        /// lies inside the map. Otherwise, and for an empty input, it returns an empty array.
        /// </summary>
        public static Point[] ConvertIfAnyVisible(this IMap map, IReadOnlyCollection<LatLon> coordinates)
        {
            var temp = new Point[coordinates.Count];

            int x = 0;
            int y = 0;
            int i = 0;
            var found = false;

            foreach (var c in coordinates)
            {
                map.LatLontoXY(out x, out y, c);
                temp[i] = new Point(x, y);

                if (map.Contains(c))
                {
                    found = true;
                }
                i++;
            }

            if (found)
                return temp;

            return new Point[0] { };
        }

        /// <summary>
        /// Converts a set of waypoints into a list of visible point blocks
        /// </summary>
        /// <param name="waypoints">The waypoints</param>
        /// <param name="waypointBlocks">The corresponding waypoints related to returned point blocks</param>
        /// <returns>The list of point blocks</returns>
		public static IList<System.Drawing.Point[]> ConvertVisibleBlocks(this IMap map, IList<TrackingWaypoint> waypoints, out IList<IList<TrackingWaypoint>> waypointBlocks)
		{
			int x = 0;
			int y = 0;
			var c = LatLon.Empty;

			waypointBlocks = new List<IList<TrackingWaypoint>>();

			IList<System.Drawing.Point[]> retVal = new List<System.Drawing.Point[]>();
			List<System.Drawing.Point> block = new List<System.Drawing.Point>();
			IList<TrackingWaypoint> wpBlock = new List<TrackingWaypoint>();

			// Splits the waypoints into runs of consecutive visible waypoints. The first outside
			// waypoint after a run is added as its exit point and closes the run, while outside
			// waypoints that don't follow a run are dropped. For example, in, in, out, out, in
			// gives the blocks [0,1,2] and [4]. waypointBlocks grows in step with retVal, so the
			// same index refers to matching pixel and waypoint blocks.
			foreach (var wp in waypoints)
			{
				c = wp.Position;
				if (!map.Contains(c))
				{
					if (block.Count > 0) //Only insert if there really is content...
					{
						map.LatLontoXY(out x, out y, c);
						block.Add(new System.Drawing.Point(x, y)); //Add the last point after exit of bounding box
                        wpBlock.Add(wp);
						retVal.Add(block.ToArray());
						waypointBlocks.Add(wpBlock);
                        wpBlock = new List<TrackingWaypoint>();
						block = new List<System.Drawing.Point>();
					}
					continue;
				}

				map.LatLontoXY(out x, out y, c);
				block.Add(new System.Drawing.Point(x, y));
                wpBlock.Add(wp);
			}

			// Adds the open run left when the last waypoint was visible; it has no trailing exit
			// point.
			if (block.Count > 0)
			{
                waypointBlocks.Add(wpBlock);
                retVal.Add(block.ToArray());
			}

			return retVal;
		}

		/// <summary>
		/// Returns the links within maxDistance of any waypoint of the tracking; the per-waypoint
		/// distances computed along the way are discarded.
		/// </summary>
		public static IEnumerable<StreetLink> Correct(Tracking tracking, double maxDistance)
        {
            IDictionary<TrackingWaypoint, double> distances = new Dictionary<TrackingWaypoint, double>();
            return GetStreetLinks(tracking.ToList(), maxDistance, out distances);
        }

        /// <summary>
        /// Checks every vertex of every link, ignoring segments between vertices. Because the
        /// comparison uses &lt;=, the later of two equally near vertices wins. If no vertex is
        /// within maxDistance, it returns LatLon.Empty and a null link.
        /// </summary>
        private static LatLon GetNearestLatLon(IEnumerable<StreetLink> streetLinks, LatLon coordinate, double maxDistance, out StreetLink nearestLink)
        {
            LatLon nearest = LatLon.Empty;
            double distanceToNearest = double.MaxValue;
            nearestLink = null;

            foreach (var link in streetLinks)
            {
                foreach (var point in link.Points)
                {
                    double distance = coordinate.QuickDistanceTo(point, DistanceUnit.Meter);
                    if (distance <= maxDistance && distance <= distanceToNearest)
                    {
                        distanceToNearest = distance;
                        nearest = point;
                        nearestLink = link;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Linear scan in which the later of two equally near candidates wins because of &lt;=. It
        /// returns LatLon.Empty when no candidate is within maxDistance or the input is empty.
        /// </summary>
        public static LatLon GetNearest(LatLon position, IEnumerable<LatLon> candidates, double maxDistance)
        {
            LatLon nearest = LatLon.Empty;
            double distanceToNearest = double.MaxValue;

            foreach (var candidate in candidates)
            {
                double distance = position.QuickDistanceTo(candidate, DistanceUnit.Meter);
                if (distance <= distanceToNearest && distance <= maxDistance)
                {
                    distanceToNearest = distance;
                    nearest = candidate;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Treats each pair of consecutive candidates as a segment and keeps the smallest distance
        /// strictly below maxDistance. It returns double.MaxValue when no segment qualifies or
        /// there are fewer than two candidates.
        /// </summary>
        public static double GetDistanceToNearestSegment(LatLon position, IList<LatLon> candidates, double maxDistance)
        {
            double closest = double.MaxValue;

            for (int i = 0; i < candidates.Count - 1; i++)
            {
                double pos = 0.5;
                double distance = MathUtil.QuickDistanceFromPointToLine(position, candidates[i], candidates[i + 1], DistanceUnit.Meter, out pos);

                if (distance < closest && distance < maxDistance)
                {
                    closest = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// Returns the shortest distance between the given position and a segment of the provided coordinates.
        /// </summary>
        public static ValuePair<LatLon, LatLon> GetNearestSegment(LatLon position, IList<LatLon> candidates, out double nearestDistance)
        {
            // Wraps each coordinate in a PointObject so the generic overload can do the search,
            // then unwraps the positions of the winning pair.
            IList<PointObject> points = new List<PointObject>();
            foreach (var candidate in candidates)
            {
                points.Add(new PointObject(candidate));
            }
            var objectsReturned = GetNearestSegment<PointObject>(position, points, out nearestDistance);
            return new ValuePair<LatLon, LatLon>(objectsReturned.First.Position, objectsReturned.Second.Position);
        }

        /// <summary>
        /// Has no distance limit. Because the comparison is strict, the first of several equally
        /// near segments is kept. With fewer than two candidates, nearestDistance stays
        /// double.MaxValue and the pair is left as constructed.
        /// </summary>
        public static ValuePair<T, T> GetNearestSegment<T>(LatLon position, IList<T> candidates, out double nearestDistance) where T : PointObject
        {
            nearestDistance = double.MaxValue;
            ValuePair<T, T> nearest = new ValuePair<T, T>();
            for (int i = 0; i < candidates.Count - 1; i++)
            {
                double pos = 0.5;
                double distance = MathUtil.QuickDistanceFromPointToLine(position, candidates[i].Position, candidates[i + 1].Position, DistanceUnit.Meter, out pos);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest.First = candidates[i];
                    nearest.Second = candidates[i + 1];
                }
            }
            return nearest;
        }

        /// <summary>
        /// Links with no segment within maxDistance score double.MaxValue. With &lt;=, such links
        /// still replace a previous pick that also scored MaxValue, so a non-empty array always
        /// returns a link, even when none is in range. An empty array returns null.
        /// </summary>
        public static StreetLink GetNearest(LatLon c, StreetLink[] streetLinks, int maxDistance)
        {
            StreetLink l = null;
            double distance = double.MaxValue;
            foreach(StreetLink s in streetLinks)
            {
                double dist = GetDistanceToNearestSegment(c, s.Points, maxDistance);
                if(dist <= distance)
                {
                    l = s;
                    distance = dist;
                }
            }
            return l;
        }

        /// <summary>
        /// Queries all links inside the bounding box of every point, then computes the segment
        /// distance for each link and point pair, so the cost grows with links times points times
        /// segments. A link is kept once if any point lies within maxDistance. distances ends up
        /// holding each point's smallest such distance, or double.MaxValue if none.
        /// </summary>
        public static IEnumerable<StreetLink> GetStreetLinks<T>(IReadOnlyCollection<T> points, double maxDistance, out IDictionary<T, double> distances) where T : PointObject
        {
            //Testcode für die Performance deswegen das Stopwatch Objekt
            var sw = Stopwatch.StartNew();
            distances = new Dictionary<T, double>();
            IList<StreetLink> streetLinks;
            foreach(var point in points)
            {
                // Dictionary.Add throws on a key that is already present, so points that compare
                // equal make the method fail.
                distances.Add(point, double.MaxValue);
            }
            var bb = points.GetBoundingBox();
            streetLinks = new List<StreetLink>();
            // Copies the query result into a list first, so the query is enumerated only once
            // before the nested loops.
            foreach(StreetLink l in new List<StreetLink>(DataQuery.QueryLinks(bb)))
            {
                foreach(var point in points)
                {
                    //taktig: für jeden Punkt wird für jeden Link der Abstand berechnet!
                    double currentDistance = GetDistanceToNearestSegment(point.Position, l.Points, maxDistance);
                    if(currentDistance < maxDistance)
                    {
                        if(currentDistance < distances[point])
                        {
                            distances[point] = currentDistance;
                        }
                        // List.Contains keeps each link only once, at the cost of a linear search
                        // per hit.
                        if(!streetLinks.Contains(l))
                        {
                            streetLinks.Add(l);
                        }
                    }
                }
            }
            sw.Stop();
            return streetLinks;
        }

        public static IEnumerable<StreetLink> GetStreetLinks(LatLon point, double maxDistance)
        {
            // A temporary waypoint supplies the bounding box around the single position, and the
            // same distance filter as in the multi-point overload follows.
            BoundingBox bb = new TrackingWaypoint() { Position = point }.GetBoundingBox();
            IList<StreetLink> streetLinks = new List<StreetLink>();
            foreach (StreetLink l in new List<StreetLink>(DataQuery.QueryLinks(bb)))
            {
                double currentDistance = GetDistanceToNearestSegment(point, l.Points, maxDistance);
                if (currentDistance < maxDistance)
                {
                    if (!streetLinks.Contains(l))
                    {
                        streetLinks.Add(l);
                    }
                }
            }
            return streetLinks;
        }

        /// <summary>
        /// does NOT take into account, that the sets created it does not need to contain ALL street links!
        /// </summary>
        public static IEnumerable<StreetLink> GetStreetLinksUsingFirstOrLast(LatLon position, IEnumerable<StreetLink> links)
        {
            IList<StreetLink> retVal = new List<StreetLink>();
            foreach(StreetLink link in links)
            {
                if(!link.FirstPoint.Equals(position) && !link.LastPoint.Equals(position))
                {
                    continue;
                }

                if(!retVal.Contains(link))
                {
                    retVal.Add(link);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sums the straight distances in meters between consecutive points, giving 0 for fewer
        /// than two points.
        /// </summary>
        public static double Distance(this IList<LatLon> list)
        {
            double distance = 0.0;
            for (int i = 0; i < list.Count - 1; i++)
            {
                distance += list[i].QuickDistanceTo(list[i + 1], DistanceUnit.Meter);
            }
            return distance;
        }

        /// <summary>
        /// Ermittelt den Straßennamen von den übergegebenen Points analog Address.Names. 
        /// Den Namen bekommt man raus, wenn die Namen einer Straße für die Liste am häufigsten enthalten sind. 
        /// </summary>
        /// <param name="coordinates">Die Liste.</param>
        /// <returns>Der Name.</returns>
        public static string GetStreetName(IList<LatLon> coordinates)
        {
            // Counts how often each joined name string occurs across the geocoded addresses;
            // addresses with empty names are skipped.
            Dictionary<string, int> tempList = new Dictionary<string, int>();
            foreach (Address address in GetAddressesInRange(coordinates))
            {
                string name = string.Join(" ", address.Names);
                if (!string.IsNullOrEmpty(name))
                {
                    if (!tempList.ContainsKey(name))
                    {
                        tempList.Add(name, 0);
                    }
                    tempList[name]++;
                }
            }
            // Because >= is used, a tie goes to whichever tied name the dictionary enumerates
            // last. The method returns null when no address has a name.
            int max = int.MinValue;
            string retVal = null;
            foreach (var keyValuePair in tempList)
            {
                if (keyValuePair.Value >= max)
                {
                    max = keyValuePair.Value;
                    retVal = keyValuePair.Key;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Makes one reverse-geocode call per coordinate and skips null results, so the returned
        /// list can be shorter and its indices need not match the coordinates.
        /// </summary>
        public static List<Address> GetAddressesInRange(IList<LatLon> coordinates)
        {
            List<Address> retVal = new List<Address>();
            foreach (LatLon coordinate in coordinates)
            {
                Address a = GeoCoder.ReverseGeoCode(coordinate);
                if (a != null)
                {
                    retVal.Add(a);
                }
            }
            return retVal;
        } //GetAddressesInRange

        /// <summary>
        /// Sets Street, Country, Zipcode and City from the AddressHelper maps built over all
        /// addresses geocoded along the arc. A null arc, or no addresses, leaves the address
        /// unchanged.
        /// </summary>
        public static void UpdateAddressInformation(Arc arc)
        {
            var ah = new Geographic.Addresses.AddressHelper();

            #region Zusatzinformationen für CategorizedArc bekommen.

            if (arc != null)
            {
                var liste = GetAddressesInRange(arc.GetCoordinates());
                if (liste.Count > 0)
                {
                    arc.Address.Street = ah.GetMaximumOccurenceValue(ah.GetMapOfStreetNames(liste));
                    arc.Address.Country = ah.GetMaximumOccurenceValue(ah.GetMapOfCountries(liste));
                    arc.Address.Zipcode = ah.GetMaximumOccurenceValue(ah.GetMapOfZipcodes(liste));
                    arc.Address.City = ah.GetMaximumOccurenceValue(ah.GetMapOfCities(liste));
                }
            }
        }
        #endregion

        /// <summary>
        /// Each direction point becomes a PointRoutePoint that holds only its position.
        /// </summary>
        public static PointRoute ConvertToPointRoute(Directions directions)
        {
            var pointRoute = new PointRoute();

            foreach (var coordinate in directions.Points)
            {
                pointRoute.Add(new PointRoutePoint() { Position = coordinate });
            }

            return pointRoute;
        }

        /// <summary>
        /// Spreads the total travel time evenly over the points, starting at today's midnight, so
        /// the first waypoint is stamped one step after midnight. For example, 600 s over 4 points
        /// gives a 150 s step and the times 00:02:30, 00:05:00, 00:07:30 and 00:10:00. With no
        /// points, the division is by zero and TimeSpan.FromSeconds throws.
        /// </summary>
        public static Tracking ConvertToTracking(Directions directions)
        {
            var tracking = new Tracking();
            tracking.Recorded = DateTime.Today;

            DateTime currentTime = DateTime.Today;
            TimeSpan totalTime = directions.GetTotalTime();
            TimeSpan timeBetween = TimeSpan.FromSeconds(totalTime.TotalSeconds / directions.Points.Length);

            foreach (var coordinate in directions.Points)
            {
                var wp = new TrackingWaypoint();
                wp.Position = coordinate;
                wp.Time = currentTime = currentTime + timeBetween;

                tracking.Add(wp);
            }

            return tracking;
        }
    }
}
