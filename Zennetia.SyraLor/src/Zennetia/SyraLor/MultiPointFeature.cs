namespace Zennetia.SyraLor
{
    using System;
    using System.Linq;
    using Zennetia.SyraLor.Internal;

    /// <summary>
    /// A feature representing a multi point
    /// GBNative MUST have JSON_SERIALIZABLE mappings setup for this class
    /// </summary>
    [JSONSerializable]
    [Obsolete("Use PointFeature")]
    public class MultiPointFeature : GISObject, IMapFeature
    {
        /// <summary>
        /// Shares the array with the source PointFeature, so changes to one show in the other.
        /// </summary>
        [Serialize]
        public LatLon[] Points;

        internal MultiPointFeature(PointFeature point)
        {
            m_columns = point.m_columns;
            m_values = point.m_values;
            Points = point.Geometries;
        }

        public override string WKT
        {
            get
            {
                // string.Join can only use strings so we need to convert locations to strngs
                var locationString = ArrayUtils.ConvertAll(Points, loc => "(" + loc.WKT + ")");
                // Each point is wrapped in its own parentheses, e.g. two points give
                // "MULTIPOINT((a),(b))". An empty array gives "MULTIPOINT()".
                return string.Format("MULTIPOINT({0})", string.Join(",", locationString));
            }
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // Stays double.MaxValue when there are no points.
            var distance = double.MaxValue;

            foreach (var point in Points)
            {
                distance = Math.Min(distance, point.DistanceTo(location, units));
            }

            return distance;
        }

        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
