/*
 * Base edit tool for map notes on the generic point-object tool. One constructor sets a title and
 * help page after the resource-based base constructor, and the other only passes a title.
 * CreateImplementation makes an active note at the click and hands it to OnCreated.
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
using Note = zalnetec.awm.Geographic.Notes.Note;

namespace zalnetec.awm.Maps.Tools.Geographic.Notes
{
    public class EditNoteTool : EditPointObjectTool<Note>
    {
        public EditNoteTool(ResourceManager resources) : base(resources)
        {
            Name = "Notizen erstellen, verschieben oder löschen";
            HelpPage = "Notizen";
        }

        public EditNoteTool() : base("Notizen bearbeiten")
        {
        }

        protected override void CreateImplementation(LatLon c)
        {

            // Unlike the location tools, no reverse geocoding happens; only the position and the
            // active flag are set.
            Note NewNote = new Note();
            NewNote.Position = c;
            NewNote.IsActive = true;

            OnCreated(NewNote);

            
        }
    }
}
