using NetTopologySuite.Geometries;

namespace Zalnetec.Gip.Models
{
    /// <summary>
    /// Represents a CTJUNKTION entry in the GIP datset.
    /// </summary>
    public sealed record GipDataSetNode
    {
        /// <summary>
        /// The object_id of the collision point (from TENPKT.DBF file).
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// The short ID of the collision point (from TENPKT.DBF file).
        /// </summary>
        public int ShortId { get; set; }

        /// <summary>
        /// The coordinate at which the collision point and therefore the intersection is located (from TENPKT.DBF file).
        /// </summary>
        public Coordinate Coordinate { get; set; }
    }
}
