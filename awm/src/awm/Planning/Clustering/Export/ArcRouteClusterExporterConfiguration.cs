/*
 * Holds the options for an export of clusters or routes. It has one ordering flag and one flag per
 * optional column, such as street, demand, bin counts or collections per year. It also has two
 * choices: whether rows describe road sections or collection points, and whether the export is
 * grouped by cluster or by route. All flags start false, and each enum property starts at its zero
 * member.
 */
using System.ComponentModel;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ArcRouteClusterExporterConfiguration
    {
        public bool OrderBySequence { get; set; }

        public bool ExportStreet { get; set; }

        public bool ExportHousenumber { get; set; }

        public bool ExportZipcode { get; set; }

        public bool ExportCity { get; set; }

        public bool ExportDemand { get; set; }

        public bool ExportSequenceNumber { get; set; }

        public bool ExportCollectionSections { get; set; }

        public bool ExportConnectionSections { get; set; }

        public bool ExportSmallBinCount { get; set; }

        public bool ExportLargeBinCount { get; set; }

        public bool ExportDetailedBinCount { get; set; }

        public bool ExportCollectionsPerYear { get; set; }

        public bool ExportDuplicateAddressSections { get; set; }

        public SectionOrCollectionPoint ExportSectionOrCollectionPoint { get; set; }

        public ClusterOrRoute ExportClusterOrRoute { get; set; }

        /// <summary>
        /// The Description attributes carry the German display text. Cluster is the zero member, so
        /// ExportClusterOrRoute holds Cluster until it is set.
        /// </summary>
        public enum ClusterOrRoute
        {
            [Description("Abfuhrgebiet")]
            Cluster,
            [Description("Route")]
            Route
        }

        /// <summary>
        /// Section is the zero member, so ExportSectionOrCollectionPoint holds Section until it is
        /// set.
        /// </summary>
        public enum SectionOrCollectionPoint
        {
            [Description("Streckenabschnitt")]
            Section,
            [Description("Sammelstelle")]
            CollectionPoint
        }
    }
}
