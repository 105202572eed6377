/*
 * Joins a set of street links into one ordered list of points by attaching each link to whichever
 * end of the growing list it touches. Links that touch neither end yet are put back at the end of
 * a queue and tried again later. ContainsAny checks whether two groups share a link.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Syralor
{
    public class StreetLinkGroup
    {
        public List<StreetLink> Links { get; set; } = new List<StreetLink>();

        public List<LatLon> GetPoints()
        {
            var points = new List<LatLon>();
            var queueLinks = new Queue<StreetLink>(Links);

            if (queueLinks.Count > 0)
            {
                //Startpunkt impliziert aus der Zwangsrichtung des ersten Links
                if (Links.First().Flags.DIR_TRAVEL == 'T')
                {
                    points.Add(Links.First().LastPoint);
                }
                else
                {
                    points.Add(Links.First().FirstPoint);
                }

                while (queueLinks.Count > 0)
                {
                    var link = queueLinks.Dequeue();

                    // The checks run in this order: tail meets FirstPoint, tail meets LastPoint
                    // (added reversed), head meets LastPoint (inserted before the head), head
                    // meets FirstPoint (reversed, then inserted before the head). For example,
                    // with a head p1, a link p4→p1 is inserted as p4…p1 in front of the list.
                    if (link.FirstPoint.Equals(points[points.Count - 1]))
                    {
                        points.AddRange(link.Points);
                    }
                    else if (link.LastPoint.Equals(points[points.Count - 1]))
                    {
                        points.AddRange(Enumerable.Reverse(link.Points));
                    }
                    else if (link.LastPoint.Equals(points.First()))
                    {
                        points.InsertRange(0, link.Points);
                    }
                    else if (link.FirstPoint.Equals(points.First()))
                    {
                        points.InsertRange(0, Enumerable.Reverse(link.Points));
                    }
                    else //Link setzt sich nicht am Anfang oder Ende fort => Link wird ans zurücksortiert, weil sie noch nicht passen
                    {
                        queueLinks.Enqueue(link);
                    }
                }
            }

            return points;
        }

        public override string ToString()
        {
            return "StreetLinkGroup, Number of links: " + Links.Count;
        }

        /// <summary>
        /// Membership is tested with List.Contains, so it relies on StreetLink equality. The method
        /// stops at the first shared link it finds.
        /// </summary>
        public bool ContainsAny(StreetLinkGroup other)
        {
            foreach (var link in Links)
            {
                if (other.Links.Contains(link))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
