/*
 * Base edit tool for vehicle locations on the generic point-object tool. The resource-based
 * constructor adds the combined hint and a help page, and the parameterless one only sets a title.
 * CreateImplementation turns a clicked coordinate into an active vehicle location and passes it to
 * OnCreated.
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
    public class EditVehicleLocationTool : EditPointObjectTool<VehicleLocation>
    {
        public EditVehicleLocationTool(ResourceManager resources) : base(resources)
        {
            StartupHint = "Mit Shift + Klick neuen Fahrzeugstandort erstellen, mit Strg + Klick einen ausgewählten Fahrzeugstandort verschieben, mit Alt + Klick Fahrzeugstandort löschen";
            HelpPage = "Standorte_bearbeiten";

        }

        public EditVehicleLocationTool() : base("Fahrzeugstandorte bearbeiten")
        {
        }
        
        protected override void CreateImplementation(LatLon c)
        {
            VehicleLocation NewLocation = new VehicleLocation();
            // The click is reverse-geocoded, with 100 given to the service constructor. The name
            // is copied from the address text afterwards, so this assignment must come before the
            // next one.
            NewLocation.Address = new ZalnetecGeoCodingService(100).ReverseGeoCode(c);
            NewLocation.Name = NewLocation.Address.ToString();
            NewLocation.Position = c;
            NewLocation.IsActive = true;
            
            OnCreated(NewLocation);
            
        }
    }
}
