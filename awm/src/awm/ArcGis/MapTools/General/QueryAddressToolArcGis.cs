/*
 * Map tool that shows the address near a clicked point. The click position is reverse-geocoded,
 * the address found is geocoded back to place a pin at the address's own position, and the address
 * text is reported as a message. A new click and deactivation both remove the previous pin.
 */
using System.Collections.Generic;

using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;

using Zennetia.SyraLor;

namespace zalnetec.awm.ArcGis.MapTools.General
{
    public class QueryAddressToolArcGis : PointObjectToolArcGis<PointObject>
    {
        public QueryAddressToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Adresse ermitteln", renderingService, clickRadius)
        {
            HasSelectUac = true;
            IsSelectEnabled = true;
            HelpPage = "Adresse_ermitteln";
        }

        public override void Deactivate()
        {
            RenderingService.RemovePinInformation();
            base.Deactivate();
        }

        public override void MapClick(GeoViewTappedEventArgs e)
        {
            // Removes the old pin before the base click handling, so the pin from an earlier query
            // is gone before a new one can be placed.
            RenderingService.RemovePinInformation();
            base.MapClick(e);
        }

        protected override void SelectImplementation(MapPoint p, IList<PointObject> candidates)
        {
            // A geocoding service is created with 100d for each call; the validity of its reverse
            // result decides between the message and the error below.
            var address = new ZalnetecGeoCodingService(100d).ReverseGeoCode(new PointObject(p).Position);
            if (address.IsValid())
            {
                var addressPosition = new ZalnetecGeoCodingService(100d).GeoCode(address);
                if (addressPosition.IsValid)
                {
                    // The pin label is the address text before its writing style is corrected
                    // below, while the message shows the corrected text.
                    RenderingService.AddPinInformation(new PointObject(addressPosition).Location, address.ToString());
                }
                new AddressHelper().AutoCorrectWritingStyleForCulture(address, PrisatraLibraryConfiguration.Instance.DefaultCountryCode);
                OnMessage($"{address}");
                return;
            }

            OnError($"Es konnte keine Adresse im Umkreis von {ClickRadius} Metern gefunden werden!");
        }
    }
}
