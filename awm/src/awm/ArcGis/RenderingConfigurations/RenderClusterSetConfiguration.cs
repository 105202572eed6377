using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;

namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Controls which parts of a cluster set are drawn; several defaults are read from the library
    /// configuration when the object is created.
    /// </summary>
    public class RenderClusterSetConfiguration
    {
        /// <summary>
        /// Legt fest, ob das Clustering gerendert werden soll.
        /// </summary>
        public bool RenderClustering { get; set; } = true;

        /// <summary>
        /// Legt fest, ob die Sammelpunkte gerendert werden sollen.
        /// </summary>
        public bool RenderCollectionPoints { get; set; } = true;

        /// <summary>
        /// Legt fest, ob die Anlieferpunkte gerendert werden sollen.
        /// </summary>
        public bool RenderScenarioLinks { get; set; } = true;

        /// <summary>
        /// Cluster, der in der Darstellung fokussiert werden soll. Es werden dann nur die Sammelpunkte des entsprechenden Clusters gerendert.
        /// </summary>
        public Cluster SelectedCluster { get; set; } = null;

        /// <summary>
        /// Sammelpunkte in nun Tour nach Jahren, entsprechend der Pickup-Times, aufteilen, statt nur nach Start/Ende.
        /// </summary>
        public bool RenderCollectionsPerYear { get; set; } = false;

        /// <summary>
        /// Off by default, like the other optional label and bin layers.
        /// </summary>
        public bool RenderBins { get; set; } = false;

        /// <summary>
        /// Namen der Cluster rendern, sofern vorhanden
        /// </summary>
        public bool RenderClusterNames { get; set; } = false;

        /// <summary>
        /// Straßennamen an den Sammelpunkten rendern, sofern vorhanden
        /// </summary>
        public bool RenderStreetNames { get; set; } = false;

        /// <summary>
        /// Off by default, so clusters keep their individual colours unless this is set.
        /// </summary>
        public bool RenderAllClustersInOneColor { get; set; } = false;

        /// <summary>
        /// Indiziert, ob alle zugewiesenen Cluster in ihren (eigenen) Farben gerendert werden sollen.
        /// </summary>
        public bool RenderAllAssignedClusterColors { get; set; } = PrisatraLibraryConfiguration.Instance.Clustering.DefaultRenderAllAssignedClusterColors;

        /// <summary>
        /// Both filters are off by default, so every collection point is drawn unless one of them
        /// is set.
        /// </summary>
        public bool RenderAssignedCollectionPointsOnly { get; set; } = false;
        public bool RenderOnlyCollectionPointsWithMatchingArcCategory { get; set; } = false;
        /// <summary>
        /// Legt fest, ob das Icon des Sammelpunktes dargestellt werden soll (z.B. normale Tonne, Glas, usw.).
        /// </summary>
        public bool RenderCollectionPointTypeIcons { get; set; } = PrisatraLibraryConfiguration.Instance.Clustering.DefaultRenderCollectionPointTypeIcons;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add types without a null check.
        /// </summary>
        public List<CollectionPointType> RenderedCollectionPointTypes { get; set; } = new List<CollectionPointType>();
    }
}
