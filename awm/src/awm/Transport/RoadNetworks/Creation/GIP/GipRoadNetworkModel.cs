/*
 * Holds the deserialized GIP export, a list of features each with a geometry and a flat set of
 * attributes, plus GipFeatureFilter, which selects features by exact attribute values.
 */
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP
{
    public class GipRoadNetworkModel
    {
        public string Type { get; set; }
        public int TotalFeatures { get; set; }
        public List<GipFeature> Features { get; set; }
    }

    public class GipFeature
    {
        public string Type { get; set; }
        public string Id { get; set; }
        public GipGeometry Geometry { get; set; }
        public GipGeometryProperties Properties { get; set; }
    }

    public class GipGeometry
    {
        public string Type { get; set; }
        /// <summary>
        /// Three levels: lines, positions within a line, values of a position. CreateArc reads
        /// value 0 as longitude and value 1 as latitude and skips positions with fewer than two
        /// values.
        /// </summary>
        public List<List<List<double>>> Coordinates { get; set; }
    }
    public class GipGeometryProperties
    {
        public int OBJECTID { get; set; }
        public int MAINNAME_OBJECTID { get; set; }
        public string FEATURENAME { get; set; }
        public string EDGE_NAME { get; set; }
        public string REG_STREETNAME { get; set; }
        public string EDGECATEGORY { get; set; }
        public string EDGECATEGORY_NAME { get; set; }
        public string DEFVAL_NAME { get; set; }
        public int NODEFROM_OBJECTID { get; set; }
        public int NODETO_OBJECTID { get; set; }
        public double SHAPELENGTH { get; set; }
        public int GIP_OBJECTID { get; set; }
        /// <summary>
        /// CreateArc accepts only 0, 1 and 2 here and throws on any other value.
        /// </summary>
        public int DIRECTION { get; set; }
        public string TYPE_NAME { get; set; }
        public string VALUE { get; set; }
        public string MEASURETYPE_NAME { get; set; }
        public string DIRECTION_NAME { get; set; }
    }

    /// <summary>
    /// A criterion left null or empty matches any feature; each set criterion must equal the
    /// feature's value exactly.
    /// </summary>
    public class GipFeatureFilter
    {
        public string DEFVAL_NAME { get; set; }
        public string TYPE_NAME { get; set; }
        public string VALUE { get; set; }
        /// <summary>
        /// Combines the three checks with AND using ordinal, case-sensitive string equality. With
        /// only DEFVAL_NAME set to "x", a feature passes when its DEFVAL_NAME is "x", whatever its
        /// TYPE_NAME and VALUE.
        /// </summary>
        public bool Match(GipGeometryProperties properties)
        {
            bool defvalMatch = true;
            if (!string.IsNullOrEmpty(DEFVAL_NAME))
            {
                defvalMatch = properties.DEFVAL_NAME == DEFVAL_NAME;
            }
            bool typeMatch = true;
            if (!string.IsNullOrEmpty(TYPE_NAME))
            {
                typeMatch = properties.TYPE_NAME == TYPE_NAME;
            }
            bool valueMatch = true;

            if (!string.IsNullOrEmpty(VALUE))
            {
                valueMatch = properties.VALUE == VALUE;
            }

            return defvalMatch && typeMatch && valueMatch;

        }
    }
}
