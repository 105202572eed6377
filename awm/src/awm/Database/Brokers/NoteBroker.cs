/*
 * Persists map Note objects in the note table. GetParameters writes group, text, edit state,
 * creation date and position. Processed date, tracking id and waypoint id are optional and are
 * written as NULL when unset. FillObject reads the values back and uses IsNull checks so that
 * missing optional values stay null on the Note. Tracking and waypoint links are kept as plain
 * ids, so loading a note does not load the linked objects.
 */
using zalnetec.awm.Geographic.Notes;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    internal class NoteBroker : PrisatraBroker<Note>
    {
        public NoteBroker(IFacade facade) : base(facade, "note", false, true) 
        {
            TableColumns = new string[] { "groupname", "text",  "edit_state", "creation_date", "processed_date", "tracking_id", "waypoint_id", "latitude", "longitude" };
        }

        protected override List<IDbDataParameter> GetParameters(Note item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            // The property Group is stored in the column groupname, and Description in text;
            // FillObject uses the same pairing.
            parameters.Add(MySqlQueryHelper.CreateParam("groupname", MySqlDbType.String, item.Group));
            parameters.Add(MySqlQueryHelper.CreateParam("text", MySqlDbType.VarChar, item.Description));
            // The edit state is stored as an integer and read back as a LayerObjectEditState.
            parameters.Add(MySqlQueryHelper.CreateParam("edit_state", MySqlDbType.Int32, item.EditState));
            parameters.Add(MySqlQueryHelper.CreateParam("creation_date", MySqlDbType.DateTime, item.CreationDate));
            parameters.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            
            // A missing processed date is stored as NULL, and FillObject turns NULL back into a
            // null ProcessedDate.
            if (item.ProcessedDate.HasValue)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("processed_date", MySqlDbType.DateTime, item.ProcessedDate.Value));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("processed_date", MySqlDbType.DateTime, DBNull.Value));
            }

            // A note with no tracking id gets NULL; the waypoint id below follows the same rule.
            if (item.TrackingId.HasValue)
            {                
                parameters.Add(MySqlQueryHelper.CreateParam("tracking_id", MySqlDbType.Int32, item.TrackingId.Value));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("tracking_id", MySqlDbType.Int32, DBNull.Value));
            }

            if (item.WaypointId.HasValue)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("waypoint_id", MySqlDbType.Int32, item.WaypointId.Value));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("waypoint_id", MySqlDbType.Int32, DBNull.Value));
            }

            return parameters;
        }

        protected override Note FillObject(DataRow row, IDbConnection connection)
        {
            Note note = new Note();
            note.Id = (int)row["id"];            
            note.Group = row.GetString("groupname");
            note.Description = row.GetString("text");            
            // Latitude is the first LatLon argument, matching the two columns written in
            // GetParameters.
            note.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            note.EditState = (Zalnetec.Library.Data.Layers.LayerObjectEditState)row.GetInt("edit_state");
            note.CreationDate = row.GetValidDateOrNow("creation_date");       

            // IsNull checks the named column for DBNull, so each optional value is read only when
            // present.
            if (!row.IsNull("processed_date"))
            {
                note.ProcessedDate = row.GetValidDateOrNow("processed_date");
            }

            if (!row.IsNull("tracking_id"))
            {
                note.TrackingId = row.GetInt("tracking_id");
            }

            if (!row.IsNull("waypoint_id"))
            {
                note.WaypointId = row.GetInt("waypoint_id");
            }           

            return note;
        }
    }
}
