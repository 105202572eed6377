/*
 * Splits street links into groups that can be joined end to end. GetIntersections collects every
 * distinct endpoint. GetIntermediates maps each endpoint to the links touching it and keeps only
 * the points where exactly two links meet that are neighbours according to their DIR_TRAVEL codes.
 * CreateConcatenableGroups turns those points into groups and keeps merging groups that share a
 * link until a full pass changes nothing. Any link that is still ungrouped then becomes a group of
 * its own. Progress and status texts are reported through OnMessageAnnounced and
 * OnProgressChanged.
 */
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Syralor
{
    public class StreetLinkGrouping : Verbose
    {
        public StreetLinkGrouping() : base(false) { }

        public IList<StreetLinkGroup> CreateConcatenableGroups(IReadOnlyCollection<StreetLink> links)
        {
            IList<StreetLinkGroup> groups = new List<StreetLinkGroup>();

            OnMessageAnnounced("Erstelle Liste von benachbarten StreetLinks ohne Abzweigung");
            OnProgressChanged(20);
            Dictionary<LatLon, StreetLinkGroup> intermediates = GetIntermediates(links);

            OnMessageAnnounced("Erstelle StreetLink-Gruppen"); ;
            OnProgressChanged(30);
            foreach (var intermediate in intermediates)
            {
                groups.Add(intermediate.Value);
            }

            int numberOfGroups = 0;
            OnMessageAnnounced("Vereinen von StreetLink-Gruppen mit gleichen StreetLinks");
            // numberOfGroups starts at 0, so the loop makes at least one pass when there is a
            // group. It stops after a pass leaves the count unchanged. Example: {A,B}, {B,C}, {D}
            // merge into {A,B,C}, {D}, so the count goes from 3 to 2. The next pass finds no
            // overlap, the count stays at 2, and the loop ends.
            while (groups.Count != numberOfGroups)
            {
                var random = new Random();
                OnProgressChanged(random.Next(100));

                numberOfGroups = groups.Count;
                var merged = false;
                // Each pass merges at most one pair. Both loops must break right after
                // groups.Remove, because carrying on with a List that changed during foreach would
                // throw an InvalidOperationException.
                foreach (var groupA in groups)
                {
                    foreach (var groupB in groups)
                    {
                        if (groupA != groupB)
                        {
                            if (groupA.ContainsAny(groupB))
                            {
                                //Links der Gruppe B hinzufügen
                                foreach (var item in groupB.Links)
                                {
                                    // This check keeps a link that both groups share from being
                                    // listed twice in the merged group.
                                    if (!groupA.Links.Contains(item))
                                    {
                                        groupA.Links.Add(item);
                                    }
                                }

                                //Gruppe B löschen
                                groupB.Links.Clear();
                                groups.Remove(groupB);

                                merged = true;
                                break; //Eine Änderung hat stattgefunden, daher händisches beenden der Schleife
                            }
                        }
                    }

                    if (merged)
                    {
                        break; //Eine Änderung hat stattgefunden, daher händisches beenden der Schleife
                    }
                }
            }

            OnMessageAnnounced("Nicht verwendete StreetLinks werden zu Gruppen hinzugefügt");
            OnProgressChanged(80);
            // Links that end at no kept point, or whose points were all left out, are not in any
            // group yet. Each of them is wrapped as a single-link group, so every input link ends
            // up in some group.
            foreach (var item in links)
            {
                if (!Contain(groups, item))
                {
                    var group = new StreetLinkGroup();
                    group.Links.Add(item);
                    groups.Add(group);
                }
            }
            OnProgressChanged(100);

            return groups;
        }


        /// <summary>
        /// Makes one group for each link, in input order, without checking whether any links can be
        /// joined.
        /// </summary>
        public IList<StreetLinkGroup> CreateSingleLinkGroups(IEnumerable<StreetLink> links)
        {
            IList<StreetLinkGroup> groups = new List<StreetLinkGroup>();

            foreach (var link in links)
            {
                var group = new StreetLinkGroup();
                group.Links.Add(link);
                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// Returns true as soon as any group holds a link equal to the given one. The groups are
        /// searched in order.
        /// </summary>
        public bool Contain(IEnumerable<StreetLinkGroup> groups, StreetLink link)
        {
            foreach (var group in groups)
            {
                if (group.Links.Contains(link))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A list with a Contains check keeps each endpoint once, even when several links start or
        /// end at it. Because of this, the dictionary keys built from these points are unique.
        /// </summary>
        private IEnumerable<LatLon> GetIntersections(IReadOnlyCollection<StreetLink> links)
        {
            IList<LatLon> intersections = new List<LatLon>();
            foreach (var link in links)
            {
                if (!intersections.Contains(link.FirstPoint))
                {
                    intersections.Add(link.FirstPoint);
                }
                if (!intersections.Contains(link.LastPoint))
                {
                    intersections.Add(link.LastPoint);
                }
            }

            return intersections;
        }

        private Dictionary<LatLon, StreetLinkGroup> GetIntermediates(IReadOnlyCollection<StreetLink> links)
        {
            // Every endpoint becomes a key here, so the lookups by FirstPoint and LastPoint below
            // always find an entry.
            var intersections = new Dictionary<LatLon, StreetLinkGroup>();
            foreach (var intersection in GetIntersections(links))
            {
                intersections.Add(intersection, new StreetLinkGroup());
            }

            //Erster Link jeder Gruppe hinzufügen
            foreach (var link in links)
            {
                // After this loop, each point's group holds every link that starts or ends there.
                intersections[link.FirstPoint].Links.Add(link);
                intersections[link.LastPoint].Links.Add(link);

            }

            //Alle weiteren, angrenzenden Links an den bestehenden hinzufügen
            foreach (var currentLink in links)
            {
                //Alle Links, die den gleichen Startpunkt haben wie der aktuelle Link und noch nicht teil der Gruppe sind, werden hinzugefügt
                foreach (var link in links)
                {
                    if (currentLink != link)
                    {
                        // A link is only added when it shares the point, is not already listed for
                        // it, and IsRealNeighbour accepts the pair.
                        if (IsFirstPointShared(currentLink, link) && (!intersections[currentLink.FirstPoint].Links.Contains(link)))
                        {
                            if (IsRealNeighbour(currentLink, link))
                            {
                                intersections[currentLink.FirstPoint].Links.Add(link);
                            }
                        }

                        if (IsLastPointShared(currentLink, link) && (!intersections[currentLink.LastPoint].Links.Contains(link)))
                        {
                            if (IsRealNeighbour(currentLink, link))
                            {
                                intersections[currentLink.LastPoint].Links.Add(link);
                            }
                        }
                    }
                }
            }

            //Gruppen mit nur zwei angrenzenden Links als Zwischenpunkte herausfiltern
            Dictionary<LatLon, StreetLinkGroup> intermediates = new Dictionary<LatLon, StreetLinkGroup>();
            foreach (var item in intersections)
            {
                // Only pass-through points stay. Example: links X p1→p2 and Y p2→p3, both 'F',
                // meet at p2; X.LastPoint equals Y.FirstPoint, so p2 is kept. A point where three
                // links meet, or where two links are not neighbours, is left out.
                if (item.Value.Links.Count == 2 && IsRealNeighbour(item.Value.Links.ElementAt(0), item.Value.Links.ElementAt(1)))
                {
                    intermediates.Add(item.Key, item.Value);
                }
            }


            return intermediates;
        }

        private IEnumerable<StreetLink> GetStreetLinksStartingOrEndingAt(IEnumerable<StreetLink> candidates, LatLon position)
        {
            IList<StreetLink> startingOrEndingAt = new List<StreetLink>();
            foreach (var candidate in candidates)
            {
                if (candidate.FirstPoint.Equals(position) || candidate.LastPoint.Equals(position))
                {
                    startingOrEndingAt.Add(candidate);
                }
            }

            return startingOrEndingAt;
        }
        
        /// <summary>
        /// Two equal links are never neighbours. A 'B' link is a neighbour of any link it shares an
        /// endpoint with. Between 'F' and 'F', or 'T' and 'T', one link's last point must be the
        /// other's first point. Between 'F' and 'T', either the first points or the last points
        /// must match. Example: F p1→p2 and T p3→p2 share their last points, so the result is true.
        /// </summary>
        private bool IsRealNeighbour(StreetLink link, StreetLink neighbour)
        {
            if (link.Equals(neighbour))
            {
                return false;
            }

            // Only the code of the first link can throw. If the neighbour's code is not 'B', 'F'
            // or 'T', the checks fall through and the method returns false.
            switch (link.Flags.DIR_TRAVEL)
            {
                case 'B':
                    if (IsAnyStartEndPointShared(link, neighbour))
                    {
                        return true;
                    }
                    break;
                case 'F':
                    if ((neighbour.Flags.DIR_TRAVEL == 'B') && IsAnyStartEndPointShared(link, neighbour))
                    {
                        return true;
                    }

                    if (neighbour.Flags.DIR_TRAVEL == 'F')
                    {
                        if (link.LastPoint.Equals(neighbour.FirstPoint) || link.FirstPoint.Equals(neighbour.LastPoint)) 
                        {
                            return true;
                        }
                    }

                    if (neighbour.Flags.DIR_TRAVEL == 'T')
                    {
                        if (link.FirstPoint.Equals(neighbour.FirstPoint) || link.LastPoint.Equals(neighbour.LastPoint))
                        {
                            return true;
                        }
                    }
                    break;
                case 'T':
                    if ((neighbour.Flags.DIR_TRAVEL == 'B') && IsAnyStartEndPointShared(link, neighbour))
                    {
                        return true;
                    }

                    if (neighbour.Flags.DIR_TRAVEL == 'F')
                    {
                        if (link.LastPoint.Equals(neighbour.LastPoint) || link.FirstPoint.Equals(neighbour.FirstPoint))
                        {
                            return true;
                        }
                    }

                    if (neighbour.Flags.DIR_TRAVEL == 'T')
                    {
                        if (link.LastPoint.Equals(neighbour.FirstPoint) || link.FirstPoint.Equals(neighbour.LastPoint))
                        {
                            return true;
                        }
                    }
                    break;
                default:
                    throw new Exception("Unexpected DIR_TRAVEL value");
            }

            return false;
        }

        /// <summary>
        /// This is true when any of the four endpoint pairings match, whichever direction the two
        /// links run.
        /// </summary>
        private bool IsAnyStartEndPointShared(StreetLink a, StreetLink b)
        {
            return a.FirstPoint.Equals(b.FirstPoint) || a.FirstPoint.Equals(b.LastPoint) ||
                a.LastPoint.Equals(b.FirstPoint) || a.LastPoint.Equals(b.LastPoint);
        }

        private bool IsFirstPointShared(StreetLink a, StreetLink b)
        {
            return a.FirstPoint.Equals(b.FirstPoint);
                
        }

        /// <summary>
        /// a.LastPoint is compared with both endpoints of b. IsFirstPointShared compares
        /// a.FirstPoint only with b.FirstPoint.
        /// </summary>
        private bool IsLastPointShared(StreetLink a, StreetLink b)
        {
            return a.LastPoint.Equals(b.FirstPoint) || a.LastPoint.Equals(b.LastPoint);
        }
    }
}
