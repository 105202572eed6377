using zalnetec.awm.Configuration;

namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Rendering options for collection points; radius and regions take their defaults from the
    /// library configuration, and all other flags start as false.
    /// </summary>
    public class RenderCollectionPointConfiguration
    {
        public bool RenderRadius { get; set; } = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRadius;
        public bool RenderRegions { get; set; } = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRegions;
        /// <summary>
        /// Vektoren mit den (prognostizierten) Aufkommen
        /// </summary>
        public bool RenderInhabitants { get; set; }
        /// <summary>
        /// Left without a default like its neighbours, so it starts as false.
        /// </summary>
        public bool RenderInhabitants2 { get; set; }
        /// <summary>
        /// Linien, welche die Sammelpunkte verschiedener Cluster gruppieren
        /// </summary>
        public bool RenderGroup { get; set; }
        /// <summary>
        /// Anzahl der Fahrzeuge, welche die zugewiesenen Sammelpunkte bedienen
        /// </summary>
        public bool RenderCollectionVatCount { get; set; }
        /// <summary>
        /// Blickrichtung des Sammelpunktes, vermessener Himmelsrichtung
        /// </summary>
        public bool RenderHeadings { get; set; }
        /// <summary>
        /// Straßenseite des Sammelpunktes
        /// </summary>
        public bool RenderSides { get; set; }
        /// <summary>
        /// Defaults to false like the other flags without an initializer.
        /// </summary>
        public bool RenderPickupPoints { get; set; }
    }
}
