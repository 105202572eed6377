/*
 * JSON shape of a note returned by the note import. It adds group, text, dates, position and edit
 * state to the inherited id. Processed date, tracking id and waypoint id may be null.
 */
using System;
using zalnetec.awm.Geographic.Notes;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.WebService.JsonObjects;

namespace zalnetec.awm.WebService.JsonObjects
{
    public class NoteJsonObject : IdJsonObject
    {
        public string Groupname { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? ProcessedDate { get; set; }
        public int? TrackingId { get; set; }
        public int? WaypointId { get; set; }
        public string Text { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public LayerObjectEditState EditState { get; set; }
    }
}
