/*
 * Splits a multi-part Polygon into single-part Polygons that keep the source's flags, name,
 * columns and values, then answers WKT and distance from those parts. WKT writes each part's first
 * geometry, which the constructor makes its only one.
 */
using System.Text;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;
using System;
using Zennetia.SyraLor.Geometry;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// GBNative MUST have JSON_SERIALIZABLE mappings setup for this class
    /// </summary>
    [JSONSerializable]
    [Obsolete("Use Polygon")]
    public class MultiPolygon : GISObject, IMapFeature
    {
        /// <summary>
        /// When built by the constructor, each entry holds one geometry of the source polygon.
        /// </summary>
        [Serialize] private Polygon[] Polygons;

        internal MultiPolygon(Polygon feature)
        {
            this.m_columns = feature.m_columns;
            this.m_values = feature.m_values;
            // One Polygon per source geometry, in source order, each carrying the source's name,
            // flags and attribute data.
            this.Polygons = ArrayUtils.ConvertAll(feature.Geometries,
                                                  polygon =>
                                                  new Polygon
                                                      {
                                                          Flags = feature.Flags,
                                                          m_columns = feature.m_columns,
                                                          m_name = feature.m_name,
                                                          m_values = feature.m_values,
                                                          Geometries = new[] {polygon}
                                                      });
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // The smallest distance to any part wins; an empty array leaves double.MaxValue.
            var distance = double.MaxValue;

            foreach (var polygon in Polygons)
            {
                distance = Math.Min(distance, polygon.DistanceTo(location, units));
            }

            return distance;
        }

        public override string WKT
        {
            get
            {

                // There is no empty case, so zero polygons produce MULTIPOLYGON() with nothing
                // inside.
                var wkt = new StringBuilder("MULTIPOLYGON(");
                var seperator = "";

                foreach (var polygon in Polygons)
                {
                    wkt.Append(seperator);

                    polygon.Geometries[0].GetBareWKT(wkt);

                    // The comma goes before every part after the first, so no trailing comma is
                    // written.
                    seperator = ",";
                }

                wkt.Append(")");
                return wkt.ToString();
            }
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        /// <summary>
        /// Every call throws NotSupportedException, leaving no native form for this feature.
        /// </summary>
        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
