/*
 * Map tool that only creates notes. The constructor switches off delete, move and select on the
 * inherited note tool. A Shift+click hands the clicked coordinate to the inherited Create, and a
 * plain click or any other modifier shows the startup hint as an error.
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
            // A plain click places no note and only repeats the hint, so creating one always needs
            // the Shift key.
            OnError(StartupHint);

        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            // Shift is the only accepted modifier; Control and Alt clicks fall through to the
            // hint.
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
