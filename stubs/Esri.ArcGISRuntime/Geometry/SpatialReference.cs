// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Geometry): spatial references known by their WKID.
using System;
using System.Collections.Concurrent;

namespace Esri.ArcGISRuntime.Geometry
{
    /// <summary>
    /// A coordinate system named by its well-known id. One instance exists per id, so equal
    /// references are also the same object.
    /// </summary>
    public sealed class SpatialReference : IEquatable<SpatialReference>
    {
        private static readonly ConcurrentDictionary<int, SpatialReference> s_cache = new ConcurrentDictionary<int, SpatialReference>();

        private SpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        public static SpatialReference Create(int wkid) => s_cache.GetOrAdd(wkid, id => new SpatialReference(id));

        public int Wkid { get; }

        /// <summary>The Web Mercator ids (3857 and its older aliases 102100, 102113, 900913) all name one system.</summary>
        internal bool IsWebMercator => Wkid == 3857 || Wkid == 102100 || Wkid == 102113 || Wkid == 900913;

        /// <summary>Geographic systems are the EPSG range 4000-4999 (WGS84 is 4326).</summary>
        public bool IsGeographic => Wkid >= 4000 && Wkid < 5000;

        /// <summary>Meters per unit of this system along the equator.</summary>
        internal double MetersPerUnit => IsGeographic ? Math.PI * 6378137.0 / 180.0 : 1.0;

        public bool IsEqual(SpatialReference other) => Equals(other);

        public bool Equals(SpatialReference other) => other != null && (other.Wkid == Wkid || (IsWebMercator && other.IsWebMercator));

        public override bool Equals(object obj) => Equals(obj as SpatialReference);

        public override int GetHashCode() => IsWebMercator ? 3857 : Wkid;

        public override string ToString() => "WKID " + Wkid;

        internal static SpatialReference CreateFromCore(SpatialReference coreSpatialReference) => coreSpatialReference;
    }

    public static class SpatialReferences
    {
        public static SpatialReference Wgs84 => SpatialReference.Create(4326);
    }
}
