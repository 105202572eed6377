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

namespace zalnetec.belrevio.Maps.Tools.Geographic.Notes
{
    /// <summary>
    /// Creation-only variant: select, move and delete are switched off, and only Shift+click
    /// creates a note.
    /// </summary>
    public class CreateNoteTool : EditNoteTool
    {
        public CreateNoteTool()
        {
            Name = "Notiz erstellen";
            HelpPage = "Notizen#Notiz_erstellen";
            StartupHint = "Verwenden Sie Shift + Klick zum Erstellen einer neuen Notiz auf der Karte";
            IsDeleteEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // Plain clicks just repeat the hint, since creation needs Shift.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            if (IsKeyPressed(k, Keys.Shift))
            {
                // Create goes through the base class, which calls CreateImplementation.
                Create(c);
            }
            else
            {
                OnError(StartupHint);
            }

        }



    }
}
