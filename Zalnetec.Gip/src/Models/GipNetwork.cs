using System.Collections.Generic;

namespace Zalnetec.Gip.Models
{
    /// <summary>
    /// Holds all network elements and lookup tables of a whole GIP dataset.
    /// This does not hold any other files that might be contained in a GIP dataset.
    /// </summary>
    public sealed record GipNetwork
    {
        /// <summary>
        /// The list of all road segments contained in the dataset. This also includes links that are no longer valid,
        /// so be sure to check the isValid flag.
        /// </summary>
        public List<GipDataSetLink> Links { get; set; }

        /// <summary>
        /// The list of all CTJUNKTION entries contained in the dataset.
        /// </summary>
        public List<GipDataSetNode> Nodes { get; set; }
    }
}
