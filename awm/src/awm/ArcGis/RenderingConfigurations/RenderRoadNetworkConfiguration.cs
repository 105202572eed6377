namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Legt die Einstellungen für das Rendern des RoadNetwork fest.
    /// </summary>
    public class RenderRoadNetworkConfiguration
    {
        /// <summary>
        /// Gibt an, ob Kommentare gerendert werden
        /// </summary>
        public bool RenderComments { get; set; }
        /// <summary>
        /// Speed-Limits der RoadSegmente rendern
        /// </summary>
        public bool RenderSpeeds { get; set; }
    }
}
