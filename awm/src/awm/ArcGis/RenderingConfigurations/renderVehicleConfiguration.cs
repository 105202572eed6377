namespace zalnetec.awm.ArcGis.RenderingConfigurations
{
    /// <summary>
    /// Vehicle display options; history is off unless it is set.
    /// </summary>
    public class RenderVehicleConfiguration
    {
        /// <summary>
        /// Alte Locations anzeigen.
        /// </summary>
        public bool RenderHistory { get; set; }
    }
}
