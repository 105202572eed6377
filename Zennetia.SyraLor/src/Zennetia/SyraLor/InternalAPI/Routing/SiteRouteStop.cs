namespace Zennetia.SyraLor.InternalAPI.Routing
{
    using System;
    using NativeInterop;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Geometry;

    /// <summary>
    /// A single stop in a route.
    /// </summary>
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    public class SiteRouteStop : RouteStop
    {
        /// <summary>
        /// Do not use. This constructor is used internally during deserialization.
        /// </summary>
        internal SiteRouteStop()
        {
        }

        /// <summary>
        /// Constructs a SiteRouteStop with the designated geographic position and polygon.
        /// </summary>
        public SiteRouteStop(LatLon position, LatLon[] polygonPoints)
            : base (position)
        {
            // A polygon ring must end on its first point, so an open ring gets closed before the
            // polygon is built.
            var exteriorRing = new LineString(EnsurePolygonClosed(polygonPoints));
            YardPolygon = new Polygon(new[] { exteriorRing });
        }

        /// <summary>
        /// Constructs a SiteRouteStop with the designated geographic position and radius (in meters).
        /// </summary>
        public SiteRouteStop(LatLon position, double radiusMeters)
            : base(position)
        {
            RadiusMeters = radiusMeters;
        }

        [Serialize]
        internal Polygon YardPolygon { get; set; } // User will likely never need to use this, hence internal.

        [Serialize]
        internal double RadiusMeters { get; set; } 

        /// <summary>
        /// Returns the input array itself if it is already closed; otherwise a copy one longer,
        /// e.g. A,B,C becomes A,B,C,A. Needs at least one point, since an empty array throws on
        /// points[0].
        /// </summary>
        LatLon[] EnsurePolygonClosed(LatLon[] points)
        {
            LatLon[] exteriorRingPoints;
            if (points[0].Equals(points[points.Length - 1]))
            {
                exteriorRingPoints = points;
            }
            else
            {
                exteriorRingPoints = new LatLon[points.Length + 1];
                points.CopyTo(exteriorRingPoints, 0);
                exteriorRingPoints[points.Length] = points[0];
            }
            return exteriorRingPoints;
        }

        bool CircularYardContainsPoint(LatLon point)
        {
            // Strict less-than, so a point exactly RadiusMeters away is outside. A polygon-only
            // stop keeps RadiusMeters at 0, so this part is always false for it.
            return Point.DistanceTo(point, DistanceUnit.METERS) < RadiusMeters;
        }

        /// <summary>
        /// Determines whether a point is considered to be either contained by the yard, or "on" the yard.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <returns>
        /// True if the point is contained in, or on, the yard; false otherwise.
        /// </returns>
        public bool ContainsPoint(LatLon point)
        {
            // Either shape is enough. The polygon is checked first and only when one was set.
            return (YardPolygon != null && YardPolygon.Contains(point))
                   || CircularYardContainsPoint(point);
        }
       
    }
}
