/*
 * Holds one way object id paired with its way name string.
 */
using NetTopologySuite.Geometries;

namespace Zalnetec.Gip.Models
{
    public sealed record GipDataSetWayNameEntry
    {
        public string WayObjectId { get; set; }

        public string WayName { get; set; }
    }
}
