/*
 * Map tool for moving dump locations. The constructor switches off the inherited create, move and
 * delete flags. A Control+click passes the clicked coordinate to the inherited Move, and other
 * modified clicks only show the hint. Plain clicks are not overridden, so they keep the inherited
 * behaviour, which the hint describes as choosing the location to move.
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
    public class MoveDumpLocationTool : EditDumpLocationTool
    {
        public MoveDumpLocationTool(ResourceManager resources) : base(resources)
        {
            Name = "Entladestellen verschieben";
            HelpPage = "Standorte#Standort_verschieben";
            StartupHint = "Mit einem Klick die Entladestelle auswählen den Sie verschieben möchten, mit Strg + Klick die neue Koordinate wählen";
            IsCreateEnabled = false;
            IsMoveEnabled = false;
            IsDeleteEnabled = false;
        }



        /// <summary>
        /// Only the modified click is handled here. Control moves, and Shift or Alt give the hint
        /// instead of creating or deleting.
        /// </summary>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                Move(c);
            }
            else
            {
                OnError(StartupHint);
            }

        }




    }
}
