namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Display options used when a route is rendered.
    /// </summary>
    public class RenderArcRouteConfiguration
    {
        /// <summary>
        /// Kommentare der Tour anzeigen
        /// </summary>
        public bool RenderComments { get; set; }
    }
}
