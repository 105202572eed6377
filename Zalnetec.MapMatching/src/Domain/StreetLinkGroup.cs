/*
 * Joins StreetLinks end to end into one polyline, oriented from a chosen start point, that acts as
 * a single IMapMatchingLink. The constructor copies the first link's points, reversed when the
 * start point is its last point. Extend appends each further link at the current end, again
 * reversing when needed and dropping the shared point. FirstPoint, LastPoint and Length are read
 * from that point list, so they follow every Extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Domain
{
    public class StreetLinkGroup : IMapMatchingLink
    {
        /// <summary>
        /// If startPoint equals neither end of sl, Points and StreetLinks stay null, and Extend
        /// then throws its empty-group exception.
        /// </summary>
        public StreetLinkGroup(StreetLink sl, LatLon startPoint)
        {

            if (startPoint.Equals(sl.FirstPoint))
            {
                Points = new List<LatLon>(sl.Points);
                StreetLinks = new List<StreetLink>();
                StreetLinks.Add(sl);
            }
            else if (startPoint.Equals(sl.LastPoint))
            {
                Points = new List<LatLon>(sl.Points.Reverse());
                StreetLinks = new List<StreetLink>();
                StreetLinks.Add(sl);
            }
        }



        public List<StreetLink> StreetLinks { get; private set; }


        public List<LatLon> Points { get; private set; }



        public LatLon FirstPoint
        {
            get
            {
                return Points.First();
            }
        }

        public LatLon LastPoint
        {
            get
            {
                return Points.Last();
            }
        }

        /// <summary>
        /// Example: with points A, B, C, a link C, D, E appends D and E. A link E, D, C is reversed
        /// first and also appends D and E. A link not touching C throws and leaves the group
        /// unchanged.
        /// </summary>
        public void Extend(StreetLink sl)
        {
            if (this.Points != null && this.Points.Count > 0)
            {
                if (Points.Last().Equals(sl.FirstPoint))
                {
                    this.Points.AddRange(sl.Points.Skip(1));
                    StreetLinks.Add(sl);
                }
                else if (Points.Last().Equals(sl.LastPoint))
                {
                    this.Points.AddRange(sl.Points.Reverse().Skip(1));
                    StreetLinks.Add(sl);
                }
                else
                    throw new Exception("IMapMatchingLink can't be extended because the given link isn't connected to the last point in the Points list!");
            }
            else
                throw new Exception("IMapMatchingLink can't be extended because the group is empty!");
        }

        /// <summary>
        /// Returns the length of this streetlink. This property is a calculated property.
        /// The performance can be counter-productive if this property is called very often.
        /// </summary>
        public double Length
        {
            get
            {
                double result = 0;

                // Recomputed on every read by summing the distances between consecutive points.
                for (int i = 0; i < this.Points.Count - 1; i++)
                    result += this.Points[i].QuickDistanceTo(Points[i + 1], DistanceUnit.METERS);

                return result;
            }
        }

        /// <summary>
        /// Matches any link with the same two end points in either order, ignoring the points
        /// between them.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IMapMatchingLink)
            {
                IMapMatchingLink link = obj as IMapMatchingLink;

                if (link.FirstPoint.Equals(this.FirstPoint) && link.LastPoint.Equals(this.LastPoint))
                    return true;
                else if (link.FirstPoint.Equals(this.LastPoint) && link.LastPoint.Equals(this.FirstPoint))
                    return true;
            }

            return false;
        }

        public BoundingBox GetBoundingBox()
        {
            return new BoundingBox(this.Points.ToArray());
        }

        public IMapMatchingLink ReverseEdge => null;

        /// <summary>
        /// Returns the summed distance in metres between the two first points and the two last
        /// points, truncated to int. Identical end points and non-link objects both give 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is IMapMatchingLink)
            {
                IMapMatchingLink other = (IMapMatchingLink)obj;
                return (int)(this.FirstPoint.QuickDistanceTo(other.FirstPoint, DistanceUnit.METERS)
                    + this.LastPoint.QuickDistanceTo(other.LastPoint, DistanceUnit.METERS));
            }
            else
                return 0;
        }
    }
}
