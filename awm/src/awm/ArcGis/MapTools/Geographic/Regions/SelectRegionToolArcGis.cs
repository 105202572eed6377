/*
 * Area map tool for choosing a region: selecting is always permitted, and deleting depends on the
 * Regions.Delete permission.
 */
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps.Rendering;

namespace zalnetec.awm.ArcGis.MapTools.Geographic.Regions
{
    public class SelectRegionToolArcGis : AreaObjectToolArcGis<GeographicRegion>
    {
        public SelectRegionToolArcGis(EsriRenderingService renderingService) : base("Region auswählen", renderingService)
        {
            HelpPage = "Regionen";
            HasSelectUac = true;
            HasDeleteUac = Impl.Instance.IsUacAllowed("Regions.Delete");
        }
    }
}
