/*
 * Map tool for dump locations: selecting is always permitted, creating, moving and deleting depend
 * on the matching DumpLocations permissions, and drawing is switched off. A create click makes a
 * dump location at the clicked position and names it after the reverse-geocoded address when one
 * is found. The new location is added to the candidates before OnCreated is raised.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.ArcGis.MapTools.Geographic.DumpLocations
{
    public class EditDumpLocationToolArcGis : PointObjectToolArcGis<DumpLocation>
    {
        public EditDumpLocationToolArcGis(string name, EsriRenderingService renderingService, int clickRadius) : base(name, renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("DumpLocations.Create");
            HasMoveUac = Impl.Instance.IsUacAllowed("DumpLocations.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("DumpLocations.Delete");
            HasDrawUac = false;
        }

        public override void Deactivate()
        {
            // Clears the highlights drawn for the owner, if one is set, before the base
            // deactivation runs.
            if (Owner != null) RenderingService.ClearHighlightedPoints(Owner);
            base.Deactivate();
        }

        protected override void CreateImplementation(MapPoint p)
        {
            var dumpLocation = new DumpLocation
            {
                Position = new PointObject(p).Position
            };

            var address = new ZalnetecGeoCodingService(100d).ReverseGeoCode(dumpLocation.Position);
            // Without a valid address, the new dump location keeps its default Address and Name
            // and carries only a position.
            if (address.IsValid())
            {
                new AddressHelper().AutoCorrectWritingStyleForCulture(address, PrisatraLibraryConfiguration.Instance.DefaultCountryCode);
                dumpLocation.Address = address;
                dumpLocation.Name = address.ToString();
            }

            // Added to Candidates first, so it is already among the candidates when OnCreated
            // runs.
            Candidates.Add(dumpLocation);
            OnCreated(dumpLocation);
        }
    }
}
