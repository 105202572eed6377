/*
 * Map tool that only deletes dump locations. It passes the resource manager to the inherited edit
 * tool and switches off create, move and select. An Alt+click passes the coordinate to the
 * inherited Delete, while a plain click or any other modifier only shows the startup hint as an
 * error.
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
    public class DeleteDumpLocationTool : EditDumpLocationTool
    {
        public DeleteDumpLocationTool(ResourceManager resources) : base(resources)
        {
            Name = "Entladestelle löschen";
            StartupHint = "Verwenden Sie Alt + Klick zum Löschen von Entladestellen!";
            HelpPage = "Standorte#Standort_löschen";
            IsCreateEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // A plain click deletes nothing and only repeats the hint, so removing a dump location
            // always needs the Alt key.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            // Alt is the only modifier accepted; Shift or Control clicks fall through to the hint
            // instead of creating or moving.
            if (IsKeyPressed(k, Keys.Alt))
            {
                Delete(c);
            }
            else
            {
                OnError(StartupHint);
            }

        }




    }
}
