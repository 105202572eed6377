/*
 * Map tool that only creates dump locations. The constructor switches off delete, move and select
 * on the inherited edit tool. A Shift+click passes the clicked coordinate to the inherited Create,
 * and any other click shows the startup hint as an error.
 */
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Waste;
using Zalnetec.Library.Controllers;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Navigation;
using zalnetec.awm.Gis;
using System.Drawing;
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    public class CreateDumpLocationTool : EditDumpLocationTool
    {
        public CreateDumpLocationTool()
        {
            Name = "Entladestelle erstellen";
            StartupHint = "Mit Shift + Klick neue Entladestelle erstellen";
            HelpPage = "Entladestellen#Neue Entladestelle erstellen";
            IsDeleteEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // A plain click never creates anything and only repeats the hint, so placing a
            // location always needs the Shift key.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            // Shift is the only modifier accepted here; Control or Alt clicks fall through to the
            // hint instead of moving or deleting.
            if (IsKeyPressed(k, Keys.Shift))
            {
                Create(c);
            }
            else
            {
                OnError(StartupHint);
            }

        }




    }
}
