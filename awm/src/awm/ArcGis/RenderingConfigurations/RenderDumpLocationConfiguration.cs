/*
 * Flags for drawing a dump location's name, position and region, all on by default.
 */
namespace zalnetec.awm.ArcGis.RenderingConfigurations
{

    public class RenderDumpLocationConfiguration
    {
        public bool RenderName { get; set; } = true;
        public bool RenderLocation { get; set; } = true;
        public bool RenderRegion { get; set; } = true;
    }
}
