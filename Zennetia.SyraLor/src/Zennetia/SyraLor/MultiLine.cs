/*
 * Splits a multi-part Line into single-part Lines that keep the source's flags, name, columns and
 * values, then answers WKT and distance from those parts. WKT reads each part's first geometry,
 * which the constructor makes its only one.
 */
namespace Zennetia.SyraLor
{
    using System.Text;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Util;
    using System;
    using Zennetia.SyraLor.Geometry;

    /// <summary>
    /// A feature representing a multi line
    /// GBNative MUST have JSON_SERIALIZABLE mappings setup for this class
    /// </summary>
    [JSONSerializable]
    [Obsolete("Use Line")]
    public class MultiLine : GISObject, IMapFeature
    {
        /// <summary>
        /// When built by the constructor, each entry holds exactly one geometry of the source Line.
        /// </summary>
        [Serialize] public Line[] Lines;

        internal MultiLine(Line line)
        {
            this.m_columns = line.m_columns;
            this.m_values = line.m_values;
            // Each source geometry becomes its own Line, so a source with three line strings
            // yields three Lines in the same order.
            this.Lines = ArrayUtils.ConvertAll(line.Geometries,
                                               lineString =>
                                               new Line
                                                   {
                                                       Flags = line.Flags,
                                                       m_columns = line.m_columns,
                                                       m_name = line.m_name,
                                                       m_values = line.m_values,
                                                       Geometries =
                                                           new[] {lineString}
                                                   });
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        public override string WKT
        {
            get
            {
                // No parts gives an empty string rather than an empty MULTILINESTRING().
                if (this.Lines.Length == 0)
                {
                    return string.Empty;
                }

                var wkt = new StringBuilder();

                wkt.Append("MULTILINESTRING(");

                var seperator = "";

                foreach (var line in this.Lines)
                {
                    wkt.Append(seperator);

                    // With two parts the output is MULTILINESTRING(, the first part's bare WKT, a
                    // comma, the second's, then ).
                    line.Geometries[0].GetBareWKT(wkt);

                    seperator = ",";
                }

                wkt.Append(")");

                return wkt.ToString();
            }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // The result is the smallest distance to any part; with no parts it stays
            // double.MaxValue.
            var distance = double.MaxValue;

            foreach (var line in this.Lines)
            {
                distance = Math.Min(distance, line.DistanceTo(location, units));
            }

            return distance;
        }

        /// <summary>
        /// Every call throws, so this feature has no native form.
        /// </summary>
        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
