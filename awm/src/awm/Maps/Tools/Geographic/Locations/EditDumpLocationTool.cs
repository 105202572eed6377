/*
 * Base edit tool for dump locations, built on the generic point-object tool. One constructor sets
 * the combined hint and help page on top of the resource-based base constructor, and the other
 * only passes a title. CreateImplementation builds an active dump location at the clicked
 * coordinate and hands it on through OnCreated.
 */
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Waste;
using Zalnetec.Library.Controllers;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Navigation;
using zalnetec.awm.Gis;
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    public class EditDumpLocationTool : EditPointObjectTool<DumpLocation>
    {
        public EditDumpLocationTool(ResourceManager resources) : base(resources)
        {
            StartupHint = "Mit Shift + Klick neue Entladestelle erstellen, mit Strg + Klick einen ausgewählte Entladestelle verschieben, mit Alt + Klick Entladestelle löschen";
            HelpPage = "Entladestellen#Entladestellen bearbeiten";

        }

        public EditDumpLocationTool() : base("Entladestellen bearbeiten")
        {
        }

        protected override void CreateImplementation(LatLon c)
        {

            DumpLocation NewLocation = new DumpLocation();
            // The address comes from reverse-geocoding the click, with 100 passed to the service
            // constructor. Address must be set first because the name is then taken from its text.
            NewLocation.Address = new ZalnetecGeoCodingService(100).ReverseGeoCode(c);
            NewLocation.Name = NewLocation.Address.ToString();
            NewLocation.Position = c;
            NewLocation.IsActive = true;

            OnCreated(NewLocation);

            
        }
    }
}
