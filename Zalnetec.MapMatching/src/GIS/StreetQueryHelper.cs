/*
 * Finds street links near a position and joins them into groups that start at junctions.
 * Initialize must run first: it loads the links inside a bounding box through DataQuery and
 * indexes every link under both of its endpoints. GetStreetGroupsForJunction follows chains of
 * links through endpoints where exactly two links meet and builds StreetLinkGroup objects.
 * GetStreetLinkGroups gathers these groups for every endpoint of the near streets. The static
 * GetLinks and GetLinksWithNearestJunction filter a collection that the caller passes in instead.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnetec.MapMatching.Domain;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.GIS
{
    public class StreetQueryHelper
    {
        private List<StreetLink> streetLinks;
        /// <summary>
        /// Keyed by link endpoint; each list holds every loaded link that starts or ends at that
        /// point.
        /// </summary>
        private Dictionary<LatLon, List<StreetLink>> intersectionMapping;
        /// <summary>
        /// One-entry cache for the single-argument GetStreetGroupsForJunction; the last two fields
        /// serve the overload that takes candidate links.
        /// </summary>
        private LatLon lastStreetGroupsJunctionPoint = LatLon.Empty;
        private List<IMapMatchingLink> lastStreetGroupsQueryResult;
        private LatLon lastCandidateGroupsJunctionPoint = LatLon.Empty;
        private List<IMapMatchingLink> lastCandidateGroupsQueryResult;

        /// <summary>
        /// Creates candidates based on a bounding box around the point.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="maxDistance"></param>
        /// <param name="candidateLinks"></param>
        /// <returns></returns>
        public static List<IMapMatchingLink> GetLinks(LatLon point, double maxDistance, IEnumerable<IMapMatchingLink> candidateLinks)
        {
            // The box is spanned by corners maxDistance feet north and south of point, each
            // shifted maxDistance feet east or west, so it is about 2·maxDistance feet square.
            LatLon pN = MathUtil.MoveAhead(point, 0, maxDistance, DistanceUnit.Feet);
            LatLon pNW = MathUtil.MoveAhead(pN, 270, maxDistance, DistanceUnit.Feet);
            LatLon pNE = MathUtil.MoveAhead(pN, 90, maxDistance, DistanceUnit.Feet);
            LatLon pS = MathUtil.MoveAhead(point, 180, maxDistance, DistanceUnit.Feet);
            LatLon pSW = MathUtil.MoveAhead(pS, 270, maxDistance, DistanceUnit.Feet);

            BoundingBox boundingBox = new BoundingBox(new LatLon[4] { pNW, pNE, pSW, pNW });
            List<IMapMatchingLink> links = new List<IMapMatchingLink>();
            foreach (var item in candidateLinks)
            {
                // A link is kept when any of its vertices lies in the box, and break keeps it from
                // being added twice. A link that crosses the box with no vertex inside is not
                // kept.
                foreach (var l in item.Points)
                {
                    if (boundingBox.Contains(l))
                    {
                        links.Add(item);
                        break;
                    }
                }
            }

            return links;
        }

        public void Initialize(BoundingBox boundingBox)
        {
            StreetLink[] links = DataQuery.QueryLinks(boundingBox);
            streetLinks = new List<StreetLink>(links);

            intersectionMapping = new Dictionary<LatLon, List<StreetLink>>();

            foreach (var link in links)
            {
                if (intersectionMapping.ContainsKey(link.FirstPoint))
                {
                    intersectionMapping[link.FirstPoint].Add(link);
                }
                else
                {
                    intersectionMapping.Add(link.FirstPoint, new List<StreetLink>() { link });
                }

                // A link whose first and last points coincide finds its key already present here
                // and is listed twice under that point.
                if (intersectionMapping.ContainsKey(link.LastPoint))
                {
                    intersectionMapping[link.LastPoint].Add(link);
                }
                else
                {
                    intersectionMapping.Add(link.LastPoint, new List<StreetLink>() { link });
                }
            }
        }

        public List<StreetLink> GetNearStreets(LatLon point, double maxDistance)
        {
            List<StreetLink> candidates = new List<StreetLink>();

            // Requires Initialize. Each link is added once, on its first segment within
            // maxDistance feet; a link with a single point has no segment and is never added.
            foreach (var link in streetLinks)
            {
                LatLon pp = link.Points[0];
                for (int i = 1; i < link.Points.Length; i++)
                {
                    LatLon p = link.Points[i];
                    if (MathUtil.DistanceFromPointToLine(point, pp, p, DistanceUnit.Feet) <= maxDistance)
                    {
                        candidates.Add(link);
                        //Found one link, go to the next street
                        break;
                    }
                    pp = p;
                }
            }

            return candidates;
        }

        public Dictionary<LatLon, List<IMapMatchingLink>> GetStreetLinkGroups(LatLon point, double maxDistance)
        {
            List<StreetLink> candidates = GetNearStreets(point, maxDistance);
            Dictionary<LatLon, List<IMapMatchingLink>> mapping = new Dictionary<LatLon, List<IMapMatchingLink>>();
            foreach (var item in candidates)
            {
                // Each distinct endpoint of a near link becomes a key, and its value is the groups
                // starting at that junction. A value may be the same list instance that
                // GetStreetGroupsForJunction holds in its cache.
                if (!mapping.ContainsKey(item.FirstPoint))
                {
                    mapping.Add(item.FirstPoint, GetStreetGroupsForJunction(item.FirstPoint));
                }
                if (!mapping.ContainsKey(item.LastPoint))
                {
                    mapping.Add(item.LastPoint, GetStreetGroupsForJunction(item.LastPoint));
                }
            }
            return mapping;
        }

        /// <summary>
        /// Searches the candidates for the junction nearest to the point and returns the links connected to it.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="maxDistance"></param>
        /// <param name="candidateLinks"></param>
        /// <param name="nearestJunctionPoint">The nearest point which is a junction.</param>
        /// <returns></returns>
        public static List<IMapMatchingLink> GetLinksWithNearestJunction(LatLon point, double maxDistance, IReadOnlyCollection<IMapMatchingLink> candidateLinks, out LatLon nearestJunctionPoint)
        {
            List<IMapMatchingLink> links = new List<IMapMatchingLink>();

            nearestJunctionPoint = LatLon.Empty;
            double minDist = double.MaxValue;

            foreach (var item in candidateLinks)
            {
                double distanceFirst = item.FirstPoint.QuickDistanceTo(point, DistanceUnit.Feet);
                double distanceLast = item.LastPoint.QuickDistanceTo(point, DistanceUnit.Feet);

                // A link qualifies when one of its endpoints is closer than the best so far and
                // differs from it, and its nearer endpoint then becomes the junction. After the
                // loop, nearestJunctionPoint is the closest endpoint among all candidates, with
                // earlier ones winning ties. With no candidates it stays LatLon.Empty and the
                // result is empty.
                if ((!item.FirstPoint.Equals(nearestJunctionPoint) && distanceFirst < minDist) || 
                    (!item.LastPoint.Equals(nearestJunctionPoint) && distanceLast < minDist))
                {
                    if (distanceFirst < distanceLast)
                    {
                        minDist = distanceFirst;
                        nearestJunctionPoint = item.FirstPoint;
                    }
                    else
                    {
                        minDist = distanceLast;
                        nearestJunctionPoint = item.LastPoint;
                    }
                }
            }

            // Every candidate that touches that junction at either end is returned, in candidate
            // order.
            foreach (var item in candidateLinks)
            {
                if (item.FirstPoint.Equals(nearestJunctionPoint) || item.LastPoint.Equals(nearestJunctionPoint))
                {
                    links.Add(item);
                }
            }

            return links;
        }

        public List<IMapMatchingLink> GetStreetGroupsForJunction(LatLon junctionPoint, IReadOnlyCollection<IMapMatchingLink> candidateLinks)
        {
            // Keeps its own one-entry cache, apart from the overload below. A hit returns the
            // same list instance, not a copy.
            if (junctionPoint.Equals(lastCandidateGroupsJunctionPoint))
            {
                return lastCandidateGroupsQueryResult;
            }
            List<IMapMatchingLink> result = new List<IMapMatchingLink>();

            // Only links whose first point is the junction are taken, so a link ending there is
            // left out. The cache is keyed by the junction alone, so repeating a junction returns
            // the earlier list whatever candidates are passed.
            foreach (var item in candidateLinks)
            {
                if (item.FirstPoint.Equals(junctionPoint))
                {
                    result.Add(item);
                }
            }

            lastCandidateGroupsJunctionPoint = junctionPoint;
            lastCandidateGroupsQueryResult = result;

            return result;
        }

        public List<StreetLink> GetStreetsForJunction(LatLon junctionPoint)
        {
            // The stored list itself is returned, so changes to it change the index; an unknown
            // point yields a new empty list.
            if (intersectionMapping.ContainsKey(junctionPoint))
            {
                return intersectionMapping[junctionPoint];
            }
            return new List<StreetLink>();
        }

        public List<IMapMatchingLink> GetStreetGroupsForJunction(LatLon junctionPoint)
        {
            //Skip if it is the same as before
            if (junctionPoint.Equals(lastStreetGroupsJunctionPoint))
            {
                return lastStreetGroupsQueryResult;
            }

            lastStreetGroupsJunctionPoint = junctionPoint;

            List<StreetLink> links = GetStreetsForJunction(junctionPoint);
            List<IMapMatchingLink> result = new List<IMapMatchingLink>();
            foreach (var link in links)
            {
                StreetLinkGroup group = null;
                LatLon nextJunction = LatLon.Empty;
                // A link leaving the junction starts a group unless it is a roundabout with
                // DIR_TRAVEL 'T'. A link arriving at the junction starts one unless it is a
                // roundabout with DIR_TRAVEL 'F'. nextJunction is the link's far end.
                if (link.FirstPoint.Equals(junctionPoint) && !(link.Flags.ROUNDABOUT && link.Flags.DIR_TRAVEL == 'T')) //If roundabout has FROM-TO direction
                {
                    group = new StreetLinkGroup(link, junctionPoint);
                    nextJunction = link.LastPoint;
                }
                else if (link.LastPoint.Equals(junctionPoint))
                {
                    if (!(link.Flags.ROUNDABOUT && link.Flags.DIR_TRAVEL == 'F')) //If roundabout has TO-FROM direction
                    {
                        group = new StreetLinkGroup(link, junctionPoint);
                        nextJunction = link.FirstPoint;
                    }
                }
                if (group != null)
                {
                    result.Add(group);
                    while (true)
                    {
                        // The chain runs on only through a point where exactly two links meet. For
                        // link a from J to X and link b from X to Y, with three links meeting at
                        // Y, the group becomes a then b and stops at Y.
                        List<StreetLink> next = GetStreetsForJunction(nextJunction);

                        //We expect two streets, we skip all other junctions (2 streets = 1 connection) 
                        if (next.Count != 2)
                        {
                            break;
                        }
                        // When both links at the point are already in the group, the chain has
                        // closed on itself; without this check a ring of links would never end.
                        if (group.StreetLinks.Contains(next[0]) && group.StreetLinks.Contains(next[1]))
                        {
                            break;
                        }

                        if (next[0].Equals(group.StreetLinks.Last()))
                        {
                            // The link that is not the group's last is appended. nextJunction
                            // moves to that link's end that does not match group.LastPoint, read
                            // before Extend.
                            if (next[1].FirstPoint.Equals(group.LastPoint))
                            {
                                nextJunction = next[1].LastPoint;
                            }
                            else if (next[1].LastPoint.Equals(group.LastPoint))
                            {
                                nextJunction = next[1].FirstPoint;
                            }
                            group.Extend(next[1]);
                        }
                        else if (next[1].Equals(group.StreetLinks.Last()))
                        {
                            if (next[0].FirstPoint.Equals(group.LastPoint))
                            {
                                nextJunction = next[0].LastPoint;
                            }
                            else if (next[0].LastPoint.Equals(group.LastPoint))
                            {
                                nextJunction = next[0].FirstPoint;
                            }
                            group.Extend(next[0]);
                        }
                        else
                        {
                            // Neither link at the point is the group's last one, so the chain
                            // cannot continue from here.
                            break;
                        }
                    }
                }
            }

            lastStreetGroupsQueryResult = result;

            return result;
        }
    }
}
