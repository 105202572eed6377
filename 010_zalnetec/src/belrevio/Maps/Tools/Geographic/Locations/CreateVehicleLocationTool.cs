using zalnetec.belrevio.Geographic.Notes;
using zalnetec.belrevio.Resources;
using zalnetec.belrevio.Waste;
using Zalnetec.Library.Controllers;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Navigation;
using zalnetec.belrevio.Waste.Garages;
using zalnetec.belrevio.Gis;
using System.Drawing;
using Zalnetec.Library.Data;
using zalnetec.belrevio.Geographic.SpeedTabs;
using zalnetec.belrevio.Geographic.Addresses;
using zalnetec.belrevio.FleetManagement;
using zalnetec.belrevio.Maps.Rendering;
using zalnetec.belrevio.Vehicles;
using zalnetec.belrevio.Geographic.Facilities;
using zalnetec.belrevio.Waste.DumpLocations;
using zalnetec.belrevio.Waste.Containers;
using zalnetec.belrevio.Tasks;

namespace zalnetec.belrevio.Maps.Tools.Geographic.Locations
{
    /// <summary>
    /// Creation-only variant for vehicle depots: only Shift+click creates; other actions are
    /// disabled.
    /// </summary>
    public class CreateVehicleLocationTool : EditVehicleLocationTool
    {
        public CreateVehicleLocationTool()
        {
            Name = "Fahrzeugstandort erstellen";
            StartupHint = "Mit Shift + Klick einen Fahrzeugstandort erstellen";
            HelpPage = "Standorte#Standort_erstellen";
            IsDeleteEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // Plain clicks show the hint instead of selecting anything.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            if (IsKeyPressed(k, Keys.Shift))
            {
                // Create runs through the base class, which calls the reverse-geocoding
                // CreateImplementation.
                Create(c);
            }
            else
            {
                OnError(StartupHint);
            }

        }




    }
}
