/*
 * Defines intersections that carry native address data and can trace the drawn path along a street
 * link. StopIntersection ties an intersection to a RouteStop and uses the stop's address when one
 * is set. RoutedIntersection is filled by Initialize with a feature, a segment offset and a point
 * index, and converts its raw address on first use. GetRouteLocations cuts a link's polyline to
 * the part between two intersections and falls back to GetPathTo, which walks a shared segment by
 * point index or draws a straight two-point line.
 */
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Routing
{
    [Unobfuscated]
    class StopIntersection : RoutedIntersection
    {
        /// <summary>
        /// Null means the intersection is not a route end point; IsEndPoint and
        /// DirectionsGenerationAddress both depend on it.
        /// </summary>
        public RouteStop EndPoint;

        internal StopIntersection()
        {
        }

        public override bool IsEndPoint
        {
            get
            {
                return EndPoint != null;
            }
        }
        public override Address DirectionsGenerationAddress
        {
            get
            {
                // Direction text prefers the stop's own address and uses the base address
                // otherwise.
                if (IsEndPoint)
                    return EndPoint.DirectionsGenerationAddress;
                return base.DirectionsGenerationAddress;
            }
        }
    }
}

namespace NativeInterop
{
    class RoutedIntersection : Intersection
    {
        FeatureInfo feature;
        private AddressEx intersectionAddress;

        internal RoutedIntersection()
        {
        }

        public AddressEx IntersectionAddress
        {
            get
            {
                // The address is converted on first read and then cached, so Initialize must run
                // before the first read; a later Initialize does not refresh the cached address.
                if (intersectionAddress == null)
                    intersectionAddress = GBMarshalHelper.gb_addressToAddressEx(rawAddress);
                return intersectionAddress;
            }
        }
        private uint segmentOffset;
        public uint SegmentOffset
        {
            get
            {
                return segmentOffset;
            }
        }
        public FeatureInfo Feature
        {
            get
            {
                return feature;
            }
        }
        int pointIndex;
        public int PointIndex
        {
            get
            {
                return pointIndex;
            }
        }
        /// <summary>
        /// Sets every per-intersection value from the native data. Feature, SegmentOffset and
        /// PointIndex come from here, and GetPathTo compares them.
        /// </summary>
        public void Initialize(GBMarshalHelper.gb_address gbAddress, GBMarshalHelper.ExtendedAddressInfo addressInfo)
        {
            feature = gbAddress.offset;
            segmentOffset = addressInfo.SegmentOffset;
            pointIndex = addressInfo.PointIndex;
            rawAddress = gbAddress;
        }

        private GBMarshalHelper.gb_address rawAddress;

        public LatLon[] GetRouteLocations(FeatureInfo featureInfo, ushort segmentId, Intersection from, Intersection to)
        {
            LocalStreetLink link;
            link = LocalStreetLink.GetStreetLink(featureInfo, segmentId);
            return GetRouteLocations(link, from, to);
        }
        internal LatLon[] GetRouteLocations(LocalStreetLink link, Intersection from, Intersection to)
        {
            LatLon fromLocation;
            LatLon toLocation;
            LatLon firstPoint;
            LatLon lastPoint;
            // Overlay is stripped from from and to so that overlay intersections still match the
            // link's plain end points.
            fromLocation = from.Location.WithNoOverlay;
            toLocation = to.Location.WithNoOverlay;
            firstPoint = link.Points[0];
            lastPoint = link.Points[link.Points.Length - 1];
            // The link runs from from to to, so its points are used unchanged.
            if (firstPoint == fromLocation
                && lastPoint == toLocation)
            {
                return link.Points;
            }

            int nearestIndex;
            // The link runs the opposite way, so a reversed copy is returned and the path still
            // starts at from.
            if (firstPoint == toLocation
                && lastPoint == fromLocation)
            {
                LatLon[] reversed = new LatLon[link.Points.Length];
                int index = link.Points.Length - 1;
                foreach (var point in link.Points)
                    reversed[index--] = point;
                return reversed;
            }
            // Neither end pair matched, so this intersection lies inside the link. nearestIndex is
            // the point index that MathUtil.Distance reports for Location, and it is used to split
            // the polyline.
            MathUtil.Distance(link.Points,
                                       out nearestIndex,
                                       Location);
            // Heading toward the link's start: Location, then points nearestIndex down to 0.
            // Example: nearestIndex 2 gives [Location, p2, p1, p0], length nearestIndex + 2.
            if (firstPoint == toLocation)
            {
                int i;
                int count = 0;
                LatLon[] path = new LatLon[nearestIndex + 2];
                path[count++] = Location;
                for (i = nearestIndex; i >= 0; i--)
                    path[count++] = link.Points[i];
                return path;
            }
            if (lastPoint == toLocation)
            {
                // If the next point equals Location it is skipped so it is not listed twice; the
                // final point is matched exactly, inner points with EqualsNoZ.
                if (nearestIndex + 1 == link.Points.Length - 1)
                {
                    if (Location == link.Points[nearestIndex + 1])
                        nearestIndex++;
                }
                else if (Location.EqualsNoZ(link.Points[nearestIndex + 1]))
                    nearestIndex++;
                // Location plus the points after nearestIndex. Example: 5 points and nearestIndex
                // 1 give [Location, p2, p3, p4].
                LatLon[] path = new LatLon[link.Points.Length - nearestIndex];
                int count = 0;
                path[count++] = Location;
                for (int i = nearestIndex + 1; i < link.Points.Length; i++)
                    path[count++] = link.Points[i];
                return path;
            }
            // Coming from the link's start: points 0 through nearestIndex, then Location.
            if (firstPoint == fromLocation)
            {
                LatLon[] path = new LatLon[nearestIndex + 2];
                int i, count = 0;
                for (i = 0; i < nearestIndex + 1; i++)
                    path[count++] = link.Points[i];
                path[count++] = Location;
                return path;
            }
            if (lastPoint == fromLocation)
            {
                // Coming from the link's end: the same skip of a point equal to Location, then the
                // points in reverse down to nearestIndex + 1, followed by Location.
                if (nearestIndex + 1 == link.Points.Length - 1)
                {
                    if (Location == link.Points[nearestIndex + 1])
                        nearestIndex++;
                }
                else if (Location.EqualsNoZ(link.Points[nearestIndex + 1]))
                    nearestIndex++;
                LatLon[] path = new LatLon[link.Points.Length - nearestIndex];
                int count = 0;
                for (int i = link.Points.Length - 1; i > nearestIndex; i--)
                    path[count++] = link.Points[i];
                path[count++] = Location;
                return path;
            }
            // No end point matched; to must be a RoutedIntersection, or the cast throws
            // InvalidCastException.
            return GetPathTo((RoutedIntersection)to);
        }
        public LatLon[] GetPathTo(RoutedIntersection other)
        {
            // Only intersections on the same feature and segment offset share a polyline; any
            // other pair gets a straight segment between the two locations.
            if (SegmentOffset == other.SegmentOffset
                    && Feature == other.Feature)
                return GetPathTo(other, LocalStreetLink.GetStreetLink(Feature, SegmentOffset).Points);

            var path = new LatLon[2];
            path[0] = Location;
            path[1] = other.Location;
            return path;
        }

        internal LatLon[] GetPathTo(RoutedIntersection other, LatLon[] points)
        {
            LatLon[] path;
            // Forward: [Location, points PointIndex+1 through other.PointIndex, other.Location].
            // Example: indexes 1 and 3 give four entries.
            if (PointIndex <= other.PointIndex)
            {
                path = new LatLon[2 + (other.PointIndex - PointIndex)];
                int count = 0;
                path[count++] = Location;
                for (int i = PointIndex + 1; i <= other.PointIndex; i++)
                    path[count++] = points[i];
                path[count++] = other.Location;
            }
            else
            {
                // The backward walk includes points[PointIndex] itself and stops before
                // other.PointIndex. Example: indexes 3 and 1 give [Location, p3, p2,
                // other.Location].
                path = new LatLon[2 + (PointIndex - other.PointIndex)];
                int count = 0;
                path[count++] = Location;
                for (int i = PointIndex; i > other.PointIndex; i--)
                    path[count++] = points[i];
                path[count++] = other.Location;
            }
            // Drops a leading or trailing point that repeats the neighbouring end location; each
            // drop needs more than two entries, so the path never shrinks below two points.
            if (path.Length > 2 && path[0] == path[1])
                path = ArrayUtils.ToArray(ArrayUtils.Skip(path, 1));
            if (path.Length > 2 && path[path.Length - 1] == path[path.Length - 2])
                path = ArrayUtils.ToArray(ArrayUtils.Take(path, path.Length - 1));

            return path;
        }
        /// <summary>
        /// Reading IntersectionAddress on both sides triggers the one-time address conversion for
        /// each.
        /// </summary>
        public bool HasSamePrimaryName(RoutedIntersection other)
        {
            return IntersectionAddress.m_addr.PrimaryName == other.IntersectionAddress.m_addr.PrimaryName;
        }
    }
}
