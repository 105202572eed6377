namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Legt fest, welche Details an den Tracking-Samples gerendert werden sollen.
    /// </summary>
    public class RenderTrackingConfiguration
    {
        /// <summary>
        /// Gibt an, ob Kommentare gerendert werden
        /// </summary>
        public bool RenderComments { get; set; }
        /// <summary>
        /// Gibt an, ob Speed-Limits und Geschwindigkeiten im Tracking gerendert werden sollen.
        /// </summary>
        public bool RenderSpeeds { get; set; }
        /// <summary>
        /// Gibt an, ob das (ursprünglich gelesene) Daten-Band gerendert werden soll.
        /// </summary>
        public bool RenderMetaData { get; set; }
    }
}
