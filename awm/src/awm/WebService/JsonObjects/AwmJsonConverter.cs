/*
 * Maps web service JSON into domain objects: a note object becomes a Note, and an error body
 * becomes a message and trace pair.
 */
using System;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.WebService.JsonObjects;
using Newtonsoft.Json;
using Zennetia.SyraLor;

namespace zalnetec.awm.WebService.JsonObjects
{
    public static class AwmJsonConverter
    {
        public static Note Convert(NoteJsonObject json)
        {
            // Text becomes Description, and the latitude and longitude pair becomes the LatLon
            // position. The remaining fields are copied by matching name.
            return new Note
            {
                CreationDate = json.CreationDate,
                Description = json.Text,
                EditState = json.EditState,
                Group = json.Groupname.ToStringIfNotNull(),
                Id = json.Id,
                LastChange = json.LastChange,
                Position = new LatLon(json.Latitude, json.Longitude),
                ProcessedDate = json.ProcessedDate,
                TrackingId = json.TrackingId,
                WaypointId = json.WaypointId
            };
        }

        public static ExceptionJsonObject ConvertToException(string response)
        {
            // A body that is not valid JSON makes JsonConvert throw a parse error in place of the
            // server's error.
            return JsonConvert.DeserializeObject<ExceptionJsonObject>(response);
        }
    }
}
