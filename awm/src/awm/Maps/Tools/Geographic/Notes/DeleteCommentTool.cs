/*
 * Map tool built on the note edit tool that only deletes. It passes the resource manager to the
 * base and switches off create, move and select. An Alt+click gives the clicked coordinate to the
 * inherited Delete, and a plain click or any other modifier only shows the startup hint as an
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

namespace zalnetec.awm.Maps.Tools.Geographic.Notes
{
    public class DeleteCommentTool : EditNoteTool
    {
        public DeleteCommentTool(ResourceManager resources) : base(resources)
        {
            Name = "Kommentar löschen";
            HelpPage = "Kommentare#Kommentar_löschen";
            StartupHint = "Verwenden Sie Alt + Klick zum Löschen von Kommentaren!";
            IsCreateEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // A plain click removes nothing and only repeats the hint, so deleting always needs
            // the Alt key.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            // Only Alt deletes; Shift or Control clicks reach the hint and neither create nor move
            // anything.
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
