/*
 * Pairs a point list with a link id as a serializable argument, filled in directly or derived from
 * a street link.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [JSONSerializable]
    public class QueryConstraintsArgs
    {
        public QueryConstraintsArgs() {}

        public QueryConstraintsArgs( LatLon[] points, ulong linkId )
        {
            Points = points;
            LinkId = linkId;
        }

        public QueryConstraintsArgs( StreetLink link )
        {
            // Only the link's first and last points are used.
            Points = new[] { link.FirstPoint, link.LastPoint };
            LinkId = link.LinkId;
        }

        public QueryConstraintsArgs( LogicalStreetLink link )
        {
            // Takes each sub-link's first point, then appends the overall end point, so three
            // links give four points.
            Points = ArrayUtils.Append( ArrayUtils.ConvertAll( link.Links, l => l.FirstPoint ), link.EndPoint );
            LinkId = link.LinkId;
        }

        [Serialize]
        public LatLon[] Points { get; set; }

        [Serialize]
        public ulong LinkId { get; set; }
    }
}
