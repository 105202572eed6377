/*
 * Flags for region rendering: fill, edges and points are on by default, names are off.
 */
namespace zalnetec.awm.ArcGis.RenderingConfigurations
{

    public class RenderGeographicRegionConfiguration
    {
        public bool RenderNames { get; set; } = false;
        public bool FillRegions { get; set; } = true;
        public bool RenderEdges { get; set; } = true;
        public bool RenderPoints { get; set; } = true;
    }
}
