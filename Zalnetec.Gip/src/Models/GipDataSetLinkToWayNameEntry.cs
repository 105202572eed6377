using CsvHelper.Configuration.Attributes;
using NetTopologySuite.Geometries;

namespace Zalnetec.Gip.Models
{
    /// <summary>
    /// This is not a source dataset, but a dataset merging information between
    /// the links and the superordinate way name dataset.
    /// </summary>
    public sealed record GipDataSetLinkToWayNameEntry
    {
        /// <summary>
        /// Identifies the link (road segment) side of the pairing, matched against a link's object
        /// ID.
        /// </summary>
        public string LinkObjectId  { get; set; }

        /// <summary>
        /// Joins to GipDataSetWayNameEntry.WayObjectId to resolve the street name.
        /// </summary>
        public string WayObjectId { get; set; }
    }
}
