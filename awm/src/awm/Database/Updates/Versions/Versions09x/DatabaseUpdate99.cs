/*
 * Migrates the database schema: it changes one timestamp column, drops the optimization table,
 * replaces latitude and longitude columns with a single 64-bit position column in seven tables,
 * and adds the tables tracking_log, waypoint, pointroutepoint and prp_cp. Execute runs every step
 * in a fixed order on one connection and reports progress through OnMessageAnnounced. Positions
 * are read into memory, staged in a session temporary table and joined back in one UPDATE per
 * table. Compressed XML blobs in tracking.waypoints and pointroute.points are unpacked into rows
 * of the new tables, with ids taken from GetNextId and carried from one record to the next. Only
 * after that conversion are the blob columns dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;
using Zalnetec.Library.Compression;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Xml;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    /// <summary>
    /// Schema update passed the number 99 through its base constructor; all the work happens in
    /// Execute and the private helpers it calls.
    /// </summary>
    public class DatabaseUpdate99 : DatabaseUpdate
    {
        #region Attributes

        /// <summary>
        /// Rows per multi-row INSERT in InsertTracking, InsertPointRoute and the prp_cp insert loop
        /// of UpdatePointRoutes; UpdatePositionColumn uses its own local limit of 100 instead.
        /// </summary>
        int maxInsertSize = 50;

        #endregion

        #region Initialization

        /// <summary>
        /// Passes 99 to the DatabaseUpdate base constructor; the class keeps no other state besides
        /// maxInsertSize.
        /// </summary>
        public DatabaseUpdate99()
            : base(99)
        {
        }

        #endregion

        #region DatabaseUpdate

        /// <summary>
        /// The order of steps matters: each position column is filled while latitude and longitude
        /// still exist, because GetPositions reads them. The new tables and foreign keys exist
        /// before UpdateTrackings and UpdatePointRoutes insert into them. The blob columns
        /// tracking.waypoints and pointroute.points are read by those two methods, so they are
        /// dropped only afterwards.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            Stopwatch sp = Stopwatch.StartNew();
            OnMessageAnnounced("Führe Update aus für " + connection.Database);
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Redefines vehicle_history.time as a non-null TIMESTAMP that defaults to the
                // current time.
                cmd.CommandText = "ALTER TABLE vehicle_history MODIFY COLUMN time TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP";
                cmd.ExecuteNonQuery();
            }
            
            // The "as" cast yields null if the connection is not a MySqlConnection; the later
            // steps use a direct cast, which would throw in that case.
            MySqlSchema.DropTable(connection as MySqlConnection, "optimization");

            OnMessageAnnounced("Positionen für Tabelle 'collectionpoint' konvertieren");
            // The new column starts with the given default of "0" and is overwritten by
            // UpdatePositionColumn from the row's latitude and longitude; the same add-then-fill
            // pair is repeated for six more tables below.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "collectionpoint");

            OnMessageAnnounced("Positionen für Tabelle 'intersection' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "intersection", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "intersection");

            OnMessageAnnounced("Positionen für Tabelle 'location' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "location", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "location");

            OnMessageAnnounced("Positionen für Tabelle 'mission_stop' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "mission_stop");

            OnMessageAnnounced("Positionen für Tabelle 'node' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "node", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "node");

            OnMessageAnnounced("Positionen für Tabelle 'note' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "note", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "note");

            OnMessageAnnounced("Positionen für Tabelle 'vehicle_history' konvertieren");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "position", MySqlDbType.Int64, true, false, true, false, "0", null);
            UpdatePositionColumn(connection, "vehicle_history");

            // Runs only after all seven tables have their position filled, because after this the
            // source coordinates are gone.
            OnMessageAnnounced("'latitide' und 'longitude' Spalten löschen");
            MySqlSchema.DropColumn(connection, "collectionpoint", "latitude");
            MySqlSchema.DropColumn(connection, "collectionpoint", "longitude");

            MySqlSchema.DropColumn(connection, "intersection", "latitude");
            MySqlSchema.DropColumn(connection, "intersection", "longitude");

            MySqlSchema.DropColumn(connection, "location", "latitude");
            MySqlSchema.DropColumn(connection, "location", "longitude");

            MySqlSchema.DropColumn(connection, "mission_stop", "latitude");
            MySqlSchema.DropColumn(connection, "mission_stop", "longitude");

            MySqlSchema.DropColumn(connection, "node", "latitude");
            MySqlSchema.DropColumn(connection, "node", "longitude");

            MySqlSchema.DropColumn(connection, "note", "latitude");
            MySqlSchema.DropColumn(connection, "note", "longitude");

            MySqlSchema.DropColumn(connection, "vehicle_history", "latitude");
            MySqlSchema.DropColumn(connection, "vehicle_history", "longitude");

            OnMessageAnnounced("Spalte 'edit_state' in Tabelle 'pointroute' hinzufügen");
            // Adds edit_state to pointroute; no code in this update writes to it, so existing rows
            // keep the given default.
            MySqlSchema.AddColumn(connection, connection.Database, "pointroute", "edit_state", MySqlDbType.Int16, false, false, true, false, "0", null);


            OnMessageAnnounced("Füge die Tabelle 'tracking_log' hinzu");
            // New table with an id primary key; each row points to one tracking through the
            // foreign key added right after it.
            MySqlSchema.CreateTable(
                (MySqlConnection)connection,
                "tracking_log",
                new List<ColumnSchema>
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true),
                    new ColumnSchema("time", MySqlDbType.DateTime, true, false),
                    new ColumnSchema("message", MySqlDbType.Text, true, false),
                    new ColumnSchema("useraccount", MySqlDbType.VarChar, true, false),
                    new ColumnSchema("id_tracking", MySqlDbType.Int32, true, false)
                },
                "id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tracking_log", "id_tracking", "tracking", "id", "FK_tracking_log_id_tracking_tracking_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);


            // These two columns are filled per tracking by InsertTracking with the length in
            // meters and the duration in ticks; trackings without convertible waypoints keep the
            // default.
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "length", MySqlDbType.Double, false, false, true, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "duration", MySqlDbType.Int64, false, false, true, false, "0", null);

            OnMessageAnnounced("Füge die Tabelle 'waypoint' hinzu");
            // Target table for the waypoints held as compressed XML in tracking.waypoints;
            // UpdateTrackings fills it, and GetInsertCommandStringForWaypoints must list the same
            // columns.
            MySqlSchema.CreateTable(
                (MySqlConnection)connection,
                "waypoint",
                new List<ColumnSchema>
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true),
                    new ColumnSchema("time", MySqlDbType.DateTime, true, false),
                    new ColumnSchema("position", MySqlDbType.Int64, true, false, true),
                    new ColumnSchema("type", MySqlDbType.Int16, true, false),
                    new ColumnSchema("sequence", MySqlDbType.Int32, true, false),
                    new ColumnSchema("comment", MySqlDbType.Text, false, false),
                    new ColumnSchema("speed", MySqlDbType.Double, false, false, 0d),
                    new ColumnSchema("heading", MySqlDbType.Double, false, false, 0d),
                    new ColumnSchema("duration", MySqlDbType.Int64, false, false, 0),
                    new ColumnSchema("id_tracking", MySqlDbType.Int32, true, false)
                }, "id");
            
            // Ties every waypoint to its tracking; the rows inserted later always carry an
            // id_tracking taken from an existing tracking row.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waypoint", "id_tracking", "tracking", "id", "FK_waypoint_id_tracking_tracking_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            // collection_event gains optional links to a waypoint and a vehicle plus its own
            // position column.
            MySqlSchema.AddColumn((MySqlConnection)connection, connection.Database, "collection_event", "id_waypoint", MySqlDbType.Int32);
            MySqlSchema.AddColumn((MySqlConnection)connection, connection.Database, "collection_event", "id_vehicle", MySqlDbType.Int32);
            MySqlSchema.AddColumn((MySqlConnection)connection, connection.Database, "collection_event", "position", MySqlDbType.Int64, true, false, false);
            // With SetNull on both actions, deleting or re-keying the waypoint or vehicle clears
            // the reference instead of blocking the change or removing the collection event.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_event", "id_waypoint", "waypoint", "id", "FK_collectionevent_id_waypoint_waypoint_id", ForeignKeyAction.SetNull, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_event", "id_vehicle", "vehicle", "id", "FK_collectionevent_id_vehicle_vehicle_id", ForeignKeyAction.SetNull, ForeignKeyAction.SetNull);
           
            
            OnMessageAnnounced("Füge die Tabelle 'pointroutepoint' hinzu");
            // Target table for the points held as compressed XML in pointroute.points;
            // GetInsertCommandStringForPRP writes these seven columns in this order.
            MySqlSchema.CreateTable(
                (MySqlConnection)connection,
                "pointroutepoint",
                new List<ColumnSchema>
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true),
                    new ColumnSchema("position", MySqlDbType.Int64, true, false, true),
                    new ColumnSchema("type", MySqlDbType.Int16, true, false),
                    new ColumnSchema("sequence", MySqlDbType.Int32, true, false),
                    new ColumnSchema("comment", MySqlDbType.Text, false, false),
                    new ColumnSchema("is_popup", MySqlDbType.Int16, false, false, 0),
                    new ColumnSchema("id_pointroute", MySqlDbType.Int32, true, false)
                }, "id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "pointroutepoint", "id_pointroute", "pointroute", "id", "FK_pointroutepoint_id_pointroute_pointroute_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            
            OnMessageAnnounced("Füge die Tabelle 'prp_cp' hinzu");
            // Link table between route points and collection points, keyed on the pair of ids.
            MySqlSchema.CreateTable(
                (MySqlConnection)connection,
                "prp_cp",
                new List<ColumnSchema>
                {
                    new ColumnSchema("id_prp", MySqlDbType.Int32, true, false),
                    new ColumnSchema("id_cp", MySqlDbType.Int32, true, false)
                },
                new List<string> { "id_prp", "id_cp" });
            // Besides the composite key, a named unique index on the same pair is added.
            MySqlSchema.AddUnique((MySqlConnection)connection, "prp_cp", new List<string> { "id_prp", "id_cp" }, "UNIQUE_prp_cp_id_prp_id_cp");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "prp_cp", "id_prp", "pointroutepoint", "id", "FK_prp_cp_prp_id_pointroutepoint_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            // This foreign key is why UpdatePointRoutes drops mappings whose collection point no
            // longer exists before inserting.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "prp_cp", "id_cp", "collectionpoint", "id", "FK_prp_cp_cp_id_collectionpoint_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            // Both conversions must come after the four CREATE TABLE steps and before the blob
            // columns are dropped below.
            UpdateTrackings(connection);
            UpdatePointRoutes(connection);

            MySqlSchema.DropColumn(connection, "tracking", "waypoints");
            MySqlSchema.DropColumn(connection, "pointroute", "points");

            sp.Stop();
            // Elapsed time is reported in minutes, as a fractional value from
            // TimeSpan.TotalMinutes.
            OnMessageAnnounced("Das Update dauerte {0} Minuten", sp.Elapsed.TotalMinutes);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies latitude and longitude of every row in tableName into its position column. All
        /// rows are loaded through GetPositions, bulk-inserted into a temporary table of (id,
        /// position) pairs, and applied with one joined UPDATE, which avoids one UPDATE statement
        /// per row.
        /// </summary>
        private void UpdatePositionColumn(IDbConnection connection, string tableName)
        {
            //gibt an, wie viele Positionen im Bulk insert geupdatet werden sollen
            int maxInsertSize = 100;

            // Holds the whole table's ids and coordinates in memory at once.
            List<ValuePair<int, LatLon>> positions = GetPositions(connection, tableName);

            using (IDbCommand cmd = connection.CreateCommand())
            {
                string tmpTableName = "tmp_" + tableName;
                // A MySQL temporary table exists only for this session; IF NOT EXISTS plus the
                // TRUNCATE below make sure it is empty even if a table of that name is still open
                // on the connection.
                cmd.CommandText = string.Format("CREATE TEMPORARY TABLE IF NOT EXISTS {0} (id INT NOT NULL, position BIGINT UNSIGNED NOT NULL)", tmpTableName);
                cmd.ExecuteNonQuery();
                
                cmd.CommandText = string.Format("TRUNCATE {0}", tmpTableName);
                cmd.ExecuteNonQuery();

                // The outer loop has no increment: i advances inside the inner loop, once per row.
                // With 250 rows and a limit of 100, insertSize is 100, 100 and 50, and i reaches
                // 100, 200 and 250.
                for (int i = 0; i < positions.Count;)
                {
                    using (IDbCommand insertCommand = connection.CreateCommand())
                    {
                        // The last batch takes only what is left, so the statement has exactly as
                        // many tuples as parameters are added below.
                        int insertSize = Math.Min(maxInsertSize, positions.Count - i);

                        insertCommand.CommandText = GetInsertCommandForTempPositionTable(tmpTableName, insertSize);

                        for (int j = 0; j < insertSize; j++)
                        {
                            // The row comes from positions[i], while j only numbers the parameter
                            // names, restarting at 0 in every batch to match the placeholders
                            // built by GetInsertCommandForTempPositionTable.
                            ValuePair<int, LatLon> element = positions[i];
                            insertCommand.Parameters.Add(insertCommand.CreateParameter(string.Format("{0}{1}", "id", j), DbType.Int32, element.First));
                            // The coordinate pair is stored as the single number LatLon.AsInt64
                            // and bound as an unsigned 64-bit value, matching the BIGINT UNSIGNED
                            // temp column.
                            insertCommand.Parameters.Add(insertCommand.CreateParameter(string.Format("{0}{1}", "position", j), DbType.UInt64, element.Second.AsInt64));
                            i++;
                        }

                        insertCommand.ExecuteNonQuery();
                    }
                }
                
                // Rows without a match in the temp table keep their current position value.
                cmd.CommandText = string.Format("UPDATE {0} origTable JOIN {1} tmpTable ON (origTable.{2} = tmpTable.id) SET origTable.position = tmpTable.position;", tableName, tmpTableName, "id");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds a multi-row INSERT with numbered placeholders. For insertSize 2 it yields "INSERT
        /// INTO tmp_x(id, position) VALUES (?id0,?position0),(?id1,?position1)"; RemoveLast is used
        /// to strip the comma left after the final tuple. Callers only pass sizes of at least 1.
        /// </summary>
        private string GetInsertCommandForTempPositionTable(string tableName, int insertSize)
        {
            StringBuilder insert = new StringBuilder();
            insert.AppendFormat("INSERT INTO {0}({1}, {2}) VALUES ", tableName, "id", "position");

            for (int i = 0; i < insertSize; i++)
            {
                insert.AppendFormat("(?{0}{1},", "id", i);
                insert.AppendFormat("?{0}{1}),", "position", i);
            }
            insert.RemoveLast();
            return insert.ToString();
        }

        /// <summary>
        /// Reads id, latitude and longitude of every row in table. The cast on id requires the
        /// column to come back as a 32-bit integer, and the coordinates are read as doubles.
        /// </summary>
        private List<ValuePair<int, LatLon>> GetPositions(IDbConnection connection, string table)
        {
            List<ValuePair<int, LatLon>> positions = new List<ValuePair<int, LatLon>>();

            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT {0}, {1}, {2} FROM {3};", "id", "latitude", "longitude", table);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = (int)reader["id"];
                        double latitude = reader.GetDouble("latitude");
                        double longitude = reader.GetDouble("longitude");
                        LatLon position = new LatLon(latitude, longitude);
                        positions.Add(new ValuePair<int, LatLon>(id, position));
                    }
                }
            }
            return positions;
        }

        /// <summary>
        /// Converts each tracking's compressed waypoint XML into rows of the waypoint table. All
        /// tracking ids are collected first and the reader is closed, because MySQL allows only one
        /// open reader per connection and the inserts need that connection. nextId starts at
        /// GetNextId("waypoint") and is handed from one InsertTracking call to the next, so
        /// waypoint ids stay unique across all trackings.
        /// </summary>
        private void UpdateTrackings(IDbConnection connection)
        {
            OnMessageAnnounced("Aufzeichnungen konvertieren");
            

            List<int> allTrackings = new List<int>();
            int nextId = connection.GetNextId("waypoint");

            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id FROM tracking ORDER BY id";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        allTrackings.Add((int)reader["id"]);
                    }
                }

                foreach (var trackingId in allTrackings)
                {
                    OnMessageAnnounced("Aufzeichnung {0} laden", trackingId);
                    // The id comes from the tracking table itself and is an int, so it is
                    // concatenated into the statement directly.
                    cmd.CommandText = "SELECT waypoints FROM tracking WHERE id = " + trackingId;

                    Tracking t = null;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Trackings with a NULL blob, or whose decompressed text is empty, get no
                        // Tracking object and are skipped, so they receive no waypoints and no
                        // length or duration update.
                        if (reader.Read() && reader["waypoints"] != DBNull.Value)
                        {
                            string waypointsXml = DecompressWaypoints((byte[])reader["waypoints"]);
                            if (!string.IsNullOrEmpty(waypointsXml))
                            {
                                t = new Tracking() { Id = trackingId };
                                // The XML is deserialized as a List<TrackingWaypoint> and added to
                                // the tracking in its stored order, which becomes the sequence
                                // value.
                                t.Add(XmlService.Read(typeof(List<TrackingWaypoint>), waypointsXml) as List<TrackingWaypoint>);
                            }
                        }
                    }

                    if (t != null)
                    {
                        OnMessageAnnounced("Aufzeichnung {0} konvertieren", t.Id);
                        // The reader above is already disposed here, so the inserts can run on the
                        // same connection.
                        nextId = InsertTracking(connection, nextId, t);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts all waypoints of t in batches of up to maxInsertSize and then stores the
        /// tracking's length and duration. It returns nextId advanced by t.Count. k numbers
        /// placeholders within one batch, while j counts across the whole tracking and becomes the
        /// sequence column: with 120 waypoints, batches hold 50, 50 and 20 rows, k runs 0 to 49
        /// each time, and j runs 0 to 119.
        /// </summary>
        private int InsertTracking(IDbConnection connection, int nextId, Tracking t)
        {
            int j = 0;

            for (int i = 0; i < t.Count;)
            {
                using (IDbCommand insertCommand = connection.CreateCommand())
                {
                    int insertSize = Math.Min(maxInsertSize, t.Count - i);

                    insertCommand.CommandText = GetInsertCommandStringForWaypoints(insertSize);
                    for (int k = 0; k < insertSize; k++)
                    {
                        TrackingWaypoint item = t[i];
                        // The new id is also written back into the waypoint object, so t holds the
                        // stored ids afterwards.
                        item.Id = nextId;
                        nextId++;
                                
                        insertCommand.Parameters.Add(insertCommand.CreateParameter(string.Format("{0}{1}", "id", k), DbType.Int32, item.Id));
                        foreach (IDbDataParameter param in GetWaypointParameters(item, j, t.Id))
                        {
                            // Each parameter from GetWaypointParameters is renamed with the row's
                            // suffix, so "time" becomes "time3" for k = 3, matching the ?time3
                            // placeholder.
                            param.ParameterName = string.Format("{0}{1}", param.ParameterName, k);
                            insertCommand.Parameters.Add(param);
                        }
                        j++;
                        i++;
                    }

                    insertCommand.ExecuteNonQuery();
                }
            }

            // Updates the tracking row keyed by id; length is computed from the waypoints in
            // meters, and duration is stored as TimeSpan ticks of 100 nanoseconds each.
            using (IDbCommand updateCommand = connection.CreateUpdateCommand("tracking", "id", "duration", "length"))
            {
                updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("id", MySqlDbType.Int32, t.Id));
                updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("length", MySqlDbType.Double, t.GetLength(DistanceUnit.Meters, false)));
                updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("duration", MySqlDbType.Int64, t.GetDuration().Ticks));
                updateCommand.ExecuteNonQuery();
            }

            return nextId;
        }

        /// <summary>
        /// Builds the multi-row waypoint INSERT with ten numbered placeholders per row. The names
        /// and their order must match the parameters from InsertTracking and GetWaypointParameters,
        /// and RemoveLast is used to strip the comma after the last tuple.
        /// </summary>
        private string GetInsertCommandStringForWaypoints(int insertSize)
        {
            StringBuilder insert = new StringBuilder();
            insert.AppendFormat(
                    "INSERT INTO waypoint({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) VALUES ",
                    "id",
                    "time",
                    "position",
                    "type",
                    "sequence",
                    "comment",
                    "speed",
                    "heading",
                    "duration",
                    "id_tracking");

            for (int i = 0; i < insertSize; i++)
            {
                insert.AppendFormat("(?{0}{1},", "id", i);
                insert.AppendFormat("?{0}{1},", "time", i);
                insert.AppendFormat("?{0}{1},", "position", i);
                insert.AppendFormat("?{0}{1},", "type", i);
                insert.AppendFormat("?{0}{1},", "sequence", i);
                insert.AppendFormat("?{0}{1},", "comment", i);
                insert.AppendFormat("?{0}{1},", "speed", i);
                insert.AppendFormat("?{0}{1},", "heading", i);
                insert.AppendFormat("?{0}{1},", "duration", i);
                insert.AppendFormat("?{0}{1}),", "id_tracking", i);
            }
            insert.RemoveLast();
            return insert.ToString();
        }

        /// <summary>
        /// Builds the unsuffixed parameters for one waypoint; InsertTracking appends the row number
        /// to each name. Speed and heading are optional on the waypoint and are stored as 0 when
        /// null, the enum type is stored as its int value, and duration is stored in ticks.
        /// </summary>
        private List<IDbDataParameter> GetWaypointParameters(TrackingWaypoint item, int sequence, int idTracking)
        {
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("time", MySqlDbType.DateTime, item.Time),
                MySqlQueryHelper.CreateParam("position", MySqlDbType.UInt64, item.Position.AsInt64),
                MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, (int)item.Type),
                MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, sequence),
                MySqlQueryHelper.CreateParam("comment", MySqlDbType.VarChar, item.Comment),
                MySqlQueryHelper.CreateParam("speed", MySqlDbType.Double, item.Speed.GetValueOrDefault()),
                MySqlQueryHelper.CreateParam("heading", MySqlDbType.Double, item.Heading.GetValueOrDefault()),
                MySqlQueryHelper.CreateParam("duration", MySqlDbType.Int64, item.Duration.Ticks),
                MySqlQueryHelper.CreateParam("id_tracking", MySqlDbType.Int32, idTracking)
            };
        }

        /// <summary>
        /// Converts each route's compressed point XML into pointroutepoint rows and then fills
        /// prp_cp. Route ids are read first so the reader is closed before inserting. Mappings from
        /// route points to collection points are gathered across all routes, filtered against
        /// existing collection points, and written in batches at the end.
        /// </summary>
        private void UpdatePointRoutes(IDbConnection connection)
        {
            OnMessageAnnounced("Routen zum Nachfahren konvertieren");
            // ids for new points start here and are carried through every InsertPointRoute call.
            int nextId = connection.GetNextId("pointroutepoint");

            List<int> allPointRoutes = new List<int>();
            List<ValuePair<int, int>> prp_cp_mapping = new List<ValuePair<int, int>>();

            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id FROM pointroute ORDER BY id";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        allPointRoutes.Add((int)reader["id"]);
                    }
                }
                
                foreach (var pointRouteId in allPointRoutes)
                {
                    OnMessageAnnounced("Route zum Nachfahren {0} laden", pointRouteId);
                    cmd.CommandText = "SELECT points FROM pointroute WHERE id = " + pointRouteId;

                    PointRoute r = null;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Routes with a NULL points blob are skipped and get no pointroutepoint
                        // rows.
                        if (reader.Read() && reader["points"] != DBNull.Value)
                        {
                            r = new PointRoute() { Id = pointRouteId };
                            r.Add(DeserializePointRoutePoints((byte[])reader["points"]));
                        }
                    }

                    if (r != null)
                    {
                        OnMessageAnnounced("Route zum Nachfahren {0} konvertieren", r.Id);
                        nextId = InsertPointRoute(connection, prp_cp_mapping, nextId, r);
                    }
                }
            }

            // Loads the ids of all existing collection points so that mappings to points that no
            // longer exist can be dropped before the foreign key on prp_cp rejects them.
            HashSet<int> idCollectionPoints = new HashSet<int>();
            using (IDbCommand idCollectionPointsCmd = connection.CreateCommand())
            {
                idCollectionPointsCmd.CommandText = "SELECT id FROM collectionpoint";
                using (IDataReader reader = idCollectionPointsCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        idCollectionPoints.Add((int)reader["id"]);
                    }
                }
            }

            // Iterating backwards keeps RemoveAt from shifting entries that have not been checked
            // yet; every removed mapping is written to the console.
            for (int i = prp_cp_mapping.Count - 1; i >= 0; i--)
            {
                if (!idCollectionPoints.Contains(prp_cp_mapping[i].Second))
                {
                    Console.WriteLine("Remove PRP-CP-Mapping: {0} to {1}", prp_cp_mapping[i].First, prp_cp_mapping[i].Second);
                    prp_cp_mapping.RemoveAt(i);
                }
            }

            // Same batching as the other inserts: i advances inside the inner loop, and an empty
            // mapping list sends no statement.
            for (int i = 0; i < prp_cp_mapping.Count;)
            {
                using (IDbCommand insertIntoPRPCP = connection.CreateCommand())
                {
                    int insertSize = Math.Min(maxInsertSize, prp_cp_mapping.Count - i);

                    StringBuilder insert = new StringBuilder();
                    // Column names and placeholders come from the command's Column and Param
                    // helpers; each placeholder gets the row number j appended so it matches the
                    // parameter names created below.
                    insert.AppendFormat("INSERT INTO prp_cp({0}, {1}) VALUES ", insertIntoPRPCP.Column("id_prp"), insertIntoPRPCP.Column("id_cp"));

                    for (int j = 0; j < insertSize; j++)
                    {
                        insert.AppendFormat("({0}{1},", insertIntoPRPCP.Param("id_prp"), j);
                        insert.AppendFormat("{0}{1}),", insertIntoPRPCP.Param("id_cp"), j);
                    }

                    insert.RemoveLast();

                    insertIntoPRPCP.CommandText = insert.ToString();

                    for (int j = 0; j < insertSize; j++)
                    {
                        // The mapping comes from prp_cp_mapping[i], while j only numbers the
                        // parameters within this batch.
                        ValuePair<int, int> mapping = prp_cp_mapping[i];

                        insertIntoPRPCP.Parameters.Add(insertIntoPRPCP.CreateParameter(string.Format("{0}{1}", "id_prp", j), DbType.Int32, mapping.First));
                        insertIntoPRPCP.Parameters.Add(insertIntoPRPCP.CreateParameter(string.Format("{0}{1}", "id_cp", j), DbType.Int32, mapping.Second));
                        i++;
                    }

                    insertIntoPRPCP.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts all points of route r in batches of up to maxInsertSize, assigns each a new id
        /// from nextId and returns the advanced value. j counts across the whole route and becomes
        /// the sequence column. For every collection point attached to a point, a (new point id,
        /// collection point id) pair is appended to prp_cp_mapping for UpdatePointRoutes to insert
        /// later.
        /// </summary>
        private int InsertPointRoute(IDbConnection connection, List<ValuePair<int, int>> prp_cp_mapping, int nextId, PointRoute r)
        {
            int j = 0;

            for (int i = 0; i < r.Count;)
            {
                using (IDbCommand insertCommand = connection.CreateCommand())
                {
                    int insertSize = Math.Min(maxInsertSize, r.Count - i);

                    insertCommand.CommandText = GetInsertCommandStringForPRP(insertSize);

                    for (int k = 0; k < insertSize; k++)
                    {
                        PointRoutePoint item = r[i];
                        // The id has to be assigned before the mappings below are recorded, so
                        // they refer to the new pointroutepoint row.
                        item.Id = nextId;

                        insertCommand.Parameters.Add(insertCommand.CreateParameter(string.Format("{0}{1}", "id", k), DbType.Int32, item.Id));
                        foreach (IDbDataParameter param in GetPointRoutePointParameters(item, j, r.Id))
                        {
                            param.ParameterName = string.Format("{0}{1}", param.ParameterName, k);
                            insertCommand.Parameters.Add(param);
                        }

                        foreach (CollectionPoint cp in item.CollectionPoints)
                        {
                            // These collection points come from DeserializePointRoutePoints and
                            // carry only an Id; whether that id still exists is checked later in
                            // UpdatePointRoutes.
                            prp_cp_mapping.Add(new ValuePair<int, int>(item.Id, cp.Id));
                        }

                        nextId++;
                        j++;
                        i++;
                    }

                    insertCommand.ExecuteNonQuery();
                }
            }
            return nextId;
        }

        /// <summary>
        /// The blob bytes are read as UTF-8 text, decompressed to XML and parsed. Every Point
        /// element in the document becomes one route point in document order. The lat, lon and type
        /// attributes are read without a check, so a Point missing one of them throws. The optional
        /// ispopup must be "true" or "false" for bool.Parse. The optional idCollectionPoint is a
        /// comma-separated list, so "12,40" adds two collection points with Id 12 and Id 40.
        /// </summary>
        public BindingList<PointRoutePoint> DeserializePointRoutePoints(byte[] xmlBytes)
        {
            var xml = Zip.Decompress(Encoding.UTF8.GetString(xmlBytes));
            var points = new BindingList<PointRoutePoint>();

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);

            var xmlPoints = doc.GetElementsByTagName("Point");
            foreach (System.Xml.XmlElement xmlItem in xmlPoints)
            {
                var routePoint = new PointRoutePoint();
                routePoint.Position = new LatLon(xmlItem.Attributes["lat"].Value.ToDouble(), xmlItem.Attributes["lon"].Value.ToDouble());
                routePoint.Type = (PointBaseType)xmlItem.Attributes["type"].Value.ToInt();

                if (xmlItem.HasAttribute("ispopup"))
                {
                    routePoint.IsPopup = bool.Parse(xmlItem.Attributes["ispopup"].Value);
                }

                if (xmlItem.HasAttribute("comment"))
                {
                    routePoint.Comment = xmlItem.Attributes["comment"].Value.ToString();
                }

                if (xmlItem.HasAttribute("idCollectionPoint"))
                {
                    foreach (var id in xmlItem.Attributes["idCollectionPoint"].Value.Split(','))
                    {
                        routePoint.CollectionPoints.Add(new CollectionPoint() { Id = id.ToInt() });
                    }

                }

                points.Add(routePoint);
            }

            return points;
        }

        /// <summary>
        /// Builds the multi-row pointroutepoint INSERT with seven numbered placeholders per row, in
        /// the column order expected by InsertPointRoute and GetPointRoutePointParameters;
        /// RemoveLast is used to strip the comma after the last tuple.
        /// </summary>
        private string GetInsertCommandStringForPRP(int insertSize)
        {
            StringBuilder insert = new StringBuilder();
            {
                insert = new StringBuilder();
                insert.AppendFormat(
                        "INSERT INTO pointroutepoint({0}, {1}, {2}, {3}, {4}, {5}, {6}) VALUES ",
                        "id",
                        "position",
                        "type",
                        "sequence",
                        "comment",
                        "is_popup",
                        "id_pointroute");

                for (int i = 0; i < insertSize; i++)
                {
                    insert.AppendFormat("(?{0}{1},", "id", i);
                    insert.AppendFormat("?{0}{1},", "position", i);
                    insert.AppendFormat("?{0}{1},", "type", i);
                    insert.AppendFormat("?{0}{1},", "sequence", i);
                    insert.AppendFormat("?{0}{1},", "comment", i);
                    insert.AppendFormat("?{0}{1},", "is_popup", i);
                    insert.AppendFormat("?{0}{1}),", "id_pointroute", i);
                }
                insert.RemoveLast();
            }
            return insert.ToString();
        }

        /// <summary>
        /// Builds the unsuffixed parameters for one route point, which InsertPointRoute renames
        /// with the row number. The enum type is stored as its int value, and IsPopup is converted
        /// with ToInt and then cast to a byte for the is_popup column.
        /// </summary>
        private List<IDbDataParameter> GetPointRoutePointParameters(PointRoutePoint item, int sequence, int idRoute)
        {
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("position", MySqlDbType.UInt64, item.Position.AsInt64),
                MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, (int)item.Type),
                MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, sequence),
                MySqlQueryHelper.CreateParam("comment", MySqlDbType.VarChar, item.Comment),
                MySqlQueryHelper.CreateParam("is_popup", MySqlDbType.Byte, (byte)item.IsPopup.ToInt()),
                MySqlQueryHelper.CreateParam("id_pointroute", MySqlDbType.Int32, idRoute)
            };
        }

        /// <summary>Dekomprimiert die Wegepunkte aus vorigem DBUpdate.</summary>
        /// <param name="data">Die Wegepunkte.</param>
        /// <returns>Die Wegepunkte.</returns>
        public static string DecompressWaypoints(byte[] data)
        {
            // Uses the same decoding as DeserializePointRoutePoints: the bytes are read as UTF-8
            // text and then passed to Zip.Decompress.
            return Zip.Decompress(Encoding.UTF8.GetString(data));
        }

        #endregion
    }
}
