/*
 * Map tool for notes: selecting is always permitted, while creating, moving and deleting depend on
 * the Comments permissions. A create click adds an active note with a placeholder description at
 * the clicked position.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Maps.Rendering;

using Zennetia.SyraLor;

namespace zalnetec.awm.ArcGis.MapTools.Geographic.Notes
{
    public class EditNoteToolArcGis : PointObjectToolArcGis<Note>
    {
        public EditNoteToolArcGis(string name, EsriRenderingService renderingService, int clickRadius) : base(name, renderingService, clickRadius)
        {
            HelpPage = "Notizen";

            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("Comments.Create");
            HasMoveUac = Impl.Instance.IsUacAllowed("Comments.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("Comments.Delete");
            HasDrawUac = false;
        }

        protected override void CreateImplementation(MapPoint p)
        {
            // Latitude is taken from the map point's Y and longitude from its X.
            var note = new Note
            {
                Description = "Neuer Kommentar",
                Position = new LatLon(p.Y, p.X),
                IsActive = true
            };

            Candidates.Add(note);
            // The note is added to Candidates before OnCreated is raised.
            OnCreated(note);
        }
    }
}
