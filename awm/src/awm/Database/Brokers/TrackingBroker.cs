/*
 * Stores and loads trackings in the MySQL table "tracking", together with their waypoints and log
 * messages, using the shared facade, a waypoint broker and a log message broker. Loading one
 * tracking by id runs a single joined query over the tracking row and its waypoints in sequence
 * order. It then attaches comments from driver notifications to the waypoints nearest in time and
 * fetches weighing events from the web service. Inserts and updates write the tracking rows
 * through the base broker before saving waypoints and new log messages. Updates also delete
 * waypoint rows that are no longer in the tracking. The remaining getters return tracking ids or
 * fully loaded trackings filtered by acceptance, tour, vehicle, date range or fraction.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Utils.Extensions;

using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.Weighing;

using MySql.Data.MySqlClient;


using Zennetia.SyraLor;

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using zalnetec.awm.WebService;
using System.Runtime.CompilerServices;


namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Stellt 'Broker' für die MySql-Datenbank zum Zugriff auf Fahrten oder auf Fahrtendaten bereit
    /// </summary>
    internal class TrackingBroker : PrisatraBroker<Tracking>
    {
        #region Constructor

        /// <summary>
        /// Used only in Get, to build waypoint objects from the joined rows; saving and deleting
        /// waypoints goes through the facade.
        /// </summary>
        private TrackingWaypointBroker wpBroker;
        /// <summary>
        /// Saves log messages that have no id yet during inserts and updates, and loads all
        /// messages of a tracking in GetLogMessages.
        /// </summary>
        private TrackingLogMessageBroker logMsgBroker;

        /// <summary>
        /// Every column listed in TableColumns has a parameter of the same name in GetParameters,
        /// 15 in all; "id" is not among them.
        /// </summary>
        public TrackingBroker(PrisatraDatabaseFacade facade)
            : base(facade, "tracking", false, true)
        {
            TableColumns = new string[]{
                "recorded",
                "name",
                "description",
                "id_vehicle",
                "id_tour",
                "benchmark_state",
                "benchmark_accepted",
                "edit_state",
                "minimum_connection_length",
                "dump_zone",
                "length",
                "duration",
                "is_exported",
                "is_invalid",
                "external_id"
            };

            wpBroker = new TrackingWaypointBroker(facade);
            logMsgBroker = new TrackingLogMessageBroker(facade);
        }

        #endregion Constructor

        #region Without Waypoints

        /// <summary>
        /// Builds exactly one parameter per entry of TableColumns. Length and duration are written
        /// as values derived by the tracking itself, and the duration is stored as a tick count, so
        /// one second is stored as 10,000,000.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(Tracking item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            parameters.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.VarChar, item.Description));
            parameters.Add(MySqlQueryHelper.CreateParam("recorded", MySqlDbType.Timestamp, item.Recorded));
            parameters.Add(MySqlQueryHelper.CreateParam("benchmark_state", MySqlDbType.Int32, item.BenchmarkState));
            // Stored as an integer; FillObject reads any non-zero value back as true.
            parameters.Add(MySqlQueryHelper.CreateParam("benchmark_accepted", MySqlDbType.Int32, item.BenchmarkAccepted.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("edit_state", MySqlDbType.Int32, item.EditState));
            parameters.Add(MySqlQueryHelper.CreateParam("minimum_connection_length", MySqlDbType.Int32, item.MinimumConnectionLength));
            parameters.Add(MySqlQueryHelper.CreateParam("dump_zone", MySqlDbType.Int32, item.DumpZone));
            parameters.Add(MySqlQueryHelper.CreateParam("length", MySqlDbType.Double, item.GetLength()));
            parameters.Add(MySqlQueryHelper.CreateParam("duration", MySqlDbType.Int64, item.GetDuration().Ticks));
            parameters.Add(MySqlQueryHelper.CreateParam("is_exported", MySqlDbType.Int32, item.IsExported));
            parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));

            // A missing vehicle, tour or IsInvalid value is written as NULL, which FillObject's
            // DBNull checks turn back into null.
            if (item.Vehicle != null)
                parameters.Add(MySqlQueryHelper.CreateParam("id_vehicle", MySqlDbType.Int32, item.Vehicle.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("id_vehicle", MySqlDbType.Int32, DBNull.Value));

            if (item.Tour != null)
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySqlDbType.Int32, item.Tour.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySqlDbType.Int32, DBNull.Value));

            // IsInvalid is nullable, so its value is unwrapped only when present and stored as a
            // 64-bit integer.
            if (item.IsInvalid != null)
                parameters.Add(MySqlQueryHelper.CreateParam("is_invalid", MySqlDbType.Int64, item.IsInvalid.Value));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("is_invalid", MySqlDbType.Int64, DBNull.Value));

            return parameters;
        }

        /// <summary>
        /// Name, benchmark_state, edit_state and benchmark_accepted are cast directly and must not
        /// be NULL; the other nullable columns are checked first. The row must also contain an
        /// "origins" column, which the query in Get supplies. Vehicle and tour are loaded through
        /// the facade on the same connection.
        /// </summary>
        protected override Tracking FillObject(DataRow row, IDbConnection connection)
        {
            Tracking tracking = new Tracking();
            tracking.Id = (int)row["id"];
            tracking.Name = (string)row["name"];
            tracking.BenchmarkState = (BenchmarkState)(int)row["benchmark_state"];
            tracking.EditState = (EditState)(int)row["edit_state"];
            tracking.BenchmarkAccepted = (int)row["benchmark_accepted"] != 0;
            tracking.MinimumConnectionLength = row.GetInt("minimum_connection_length");
            tracking.DumpZone = row.GetInt("dump_zone");

            // Description stays unset when the column is NULL.
            if (!DBNull.Value.Equals(row["description"]))
                tracking.Description = (string)row["description"];

            if (row["recorded"] != DBNull.Value)
                tracking.Recorded = row.GetValidDateOrNow("recorded");

            if (row["external_id"] != DBNull.Value)
                tracking.ExternalId = (string)row["external_id"];

            tracking.IsExported = row.GetInt("is_exported");

            if (!row["id_vehicle"].Equals(DBNull.Value))
                tracking.Vehicle = facade.Get<Vehicle>(connection, (int)row["id_vehicle"]);

            if (!row["id_tour"].Equals(DBNull.Value))
                tracking.Tour = facade.Get<Tour>(connection, (int)row["id_tour"]);


            if (!row["is_invalid"].Equals(DBNull.Value))
                tracking.IsInvalid = row.GetLong("is_invalid");

            // Origins arrive as a comma-separated list from GROUP_CONCAT. Each entry is parsed as
            // an integer and kept only if TrackingOrigin defines it; for "1,x,99" the x is
            // skipped, and 99 is skipped unless it is a defined value.
            if (!row["origins"].Equals(DBNull.Value))
            {
                var origins = row["origins"].ToStringIfNotNull().Split(',');
                foreach (var origin in origins)
                {
                    int val;
                    if (int.TryParse(origin, out val))
                    {
                        var originType = (TrackingOrigin)val;
                        if (Enum.IsDefined(typeof(TrackingOrigin), originType))
                            tracking.Origins.Add(originType);
                    }
                }
            }

            return tracking;
        }

        /// <summary>
        /// Needs a tracking with vehicle and tour. Its waypoints are grouped by calendar day, and
        /// one query reads all non-empty notification comments from the start of the earliest day
        /// to the end of the latest day. Each comment goes to the waypoint closest in time on the
        /// same day.
        /// </summary>
        internal static void LoadDriverComments(IDbConnection connection, Tracking tracking)
        {
            if (tracking == null || tracking.Vehicle == null || tracking.Tour == null)
                return;

            var waypointsByDay = tracking
                .GroupBy(wp => wp.Time.Date)
                .ToDictionary(
                    group => group.Key,
                    group => group.ToList());

            // A tracking without waypoints returns here without querying.
            if (waypointsByDay.Count == 0)
                return;

            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"SELECT time, comment FROM driver_notification
WHERE vehicle_id = ?vehicleId AND tour_id = ?tourId
    AND time >= ?from AND time < ?until
    AND comment IS NOT NULL AND TRIM(comment) <> ''
ORDER BY time, id";

                command.Parameters.Add(MySqlQueryHelper.CreateParam("?vehicleId", MySqlDbType.Int32, tracking.Vehicle.Id));
                command.Parameters.Add(MySqlQueryHelper.CreateParam("?tourId", MySqlDbType.Int32, tracking.Tour.Id));
                // With waypoints on days 3 and 5, the range runs from the start of day 3 to the
                // end of day 5. Comments from day 4 are read but then dropped by the TryGetValue
                // check below.
                command.Parameters.Add(MySqlQueryHelper.CreateParam("?from", MySqlDbType.Datetime, waypointsByDay.Keys.Min().ToStartOfDay()));
                command.Parameters.Add(MySqlQueryHelper.CreateParam("?until", MySqlDbType.Datetime, waypointsByDay.Keys.Max().ToEndOfDay()));

                using (var reader = command.ExecuteReader())
                {
                    int timeOrdinal = reader.GetOrdinal("time");
                    int commentOrdinal = reader.GetOrdinal("comment");
                    // Each day's list is sorted only once, when its first comment arrives, because
                    // FindClosestWaypoint's binary search needs ascending times; days without
                    // comments are never sorted.
                    HashSet<DateTime> sortedDays = new HashSet<DateTime>();

                    while (reader.Read())
                    {
                        DateTime commentTime = reader.GetDateTime(timeOrdinal);
                        string comment = reader.GetString(commentOrdinal);

                        if (string.IsNullOrWhiteSpace(comment))
                            continue;

                        List<TrackingWaypoint> dayWaypoints;
                        if (!waypointsByDay.TryGetValue(commentTime.Date, out dayWaypoints))
                            continue;

                        if (sortedDays.Add(commentTime.Date))
                            dayWaypoints.Sort((left, right) => left.Time.CompareTo(right.Time));

                        TrackingWaypoint closestWaypoint = FindClosestWaypoint(dayWaypoints, commentTime);

                        // An empty waypoint comment is replaced outright. Otherwise the new
                        // comment is appended on a new line, unless it already appears there as a
                        // whole line, so loading the same tracking twice does not repeat text.
                        if (string.IsNullOrWhiteSpace(closestWaypoint.Comment))
                        {
                            closestWaypoint.Comment = comment;
                        }
                        else if (!ContainsComment(closestWaypoint.Comment, comment))
                        {
                            closestWaypoint.Comment = closestWaypoint.Comment + Environment.NewLine + comment;
                        }

                        // Marks the waypoint as a comment point and then clears its dirty state,
                        // as Get does for each waypoint it loads.
                        closestWaypoint.Type = PointBaseType.KOMMENTAR;
                        closestWaypoint.MarkAsNotDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Expects a non-empty list sorted ascending by Time; LoadDriverComments only passes day
        /// groups, which hold at least one waypoint. The loop is a lower-bound search that ends at
        /// the first index whose time is not before the given time.
        /// </summary>
        internal static TrackingWaypoint FindClosestWaypoint(List<TrackingWaypoint> waypoints, DateTime time)
        {
            int low = 0;
            int high = waypoints.Count;

            while (low < high)
            {
                int mid = low + (high - low) / 2;
                if (waypoints[mid].Time < time)
                    low = mid + 1;
                else
                    high = mid;
            }

            // Low 0 means every waypoint is at or after the time, and low equal to Count means
            // every waypoint is before it; in both cases there is only one neighbour.
            if (low == 0)
                return waypoints[0];
            if (low == waypoints.Count)
                return waypoints[low - 1];

            TrackingWaypoint beforeWaypoint = waypoints[low - 1];
            TrackingWaypoint afterWaypoint = waypoints[low];

            // Ties go to the earlier waypoint. With waypoints at 10:00 and 10:10, a comment at
            // 10:05 picks 10:00 (5 vs 5 minutes), and one at 10:06 picks 10:10 (6 vs 4).
            return (time - beforeWaypoint.Time <= afterWaypoint.Time - time)
                ? beforeWaypoint
                : afterWaypoint;
        }

        /// <summary>
        /// Pads both strings with Environment.NewLine so only whole lines match: for existing lines
        /// "ab" and "cd", the comment "cd" is found but "c" is not.
        /// </summary>
        private static bool ContainsComment(string existingComments, string comment)
        {
            string paddedExistingComments = Environment.NewLine + existingComments + Environment.NewLine;
            string paddedComment = Environment.NewLine + comment + Environment.NewLine;
            return paddedExistingComments.Contains(paddedComment);

        }

        /// <summary>
        /// Does nothing for a null tracking. It sets an empty list when tour or vehicle is missing,
        /// or when the web service call throws for any reason.
        /// </summary>
        private static void LoadWeighingEvents(Tracking tracking)
        {
            if (tracking == null)
            {
                return;
            }

            if (tracking.Tour == null || tracking.Vehicle == null)
            {
                tracking.WeighingEvents = new List<WeighingEvent>();
                return;
            }

            try
            {
                var webService = new AwmWebService();
                // Asks for the whole recorded day, from 00:00:00 to 23:59:59, and sorts the events
                // by time.
                tracking.WeighingEvents = webService.GetWeighingEvents(tracking.Recorded.Date, tracking.Recorded.Date.AddDays(1).Subtract(TimeSpan.FromSeconds(1)), tracking.Vehicle, tracking.Tour).OrderBy(x => x.Time).ToList();
            }
            catch
            {
                tracking.WeighingEvents = new List<WeighingEvent>();
            }
        }

        #endregion Without Waypoints

        #region With Waypoints

        /// <summary>
        /// Inserts the single tracking row, then saves its waypoints, which the tracking
        /// enumerates; unlike the batch insert, this saves no log messages.
        /// </summary>
        protected void Insert(IDbConnection connection, Tracking item)
        {
            base.Insert(connection, new List<Tracking>() { item });
            facade.Save(connection, item.ToList());
        }

        /// <summary>
        /// Writes all tracking rows first, then saves the waypoints of every tracking in one call
        /// and the log messages without an id.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<Tracking> items)
        {
            base.Insert(connection, items);

            try
            {
                var waypoints = new List<TrackingWaypoint>();

                foreach (var item in items)
                {
                    waypoints.AddRange(item);
                    // Notifications stay off while waypoints and log messages are saved. The
                    // finally block turns them back on and raises one Waypoints change per
                    // tracking, even when a save throws.
                    item.IsPropertyChangedNotificationEnabled = false;
                }

                facade.Save(connection, waypoints);
                logMsgBroker.Save(connection, items.Where(x => x.Log != null).SelectMany(x => x.Log).Where(m => !m.HasId).ToList());
            }
            finally
            {
                foreach (var item in items)
                {
                    item.IsPropertyChangedNotificationEnabled = true;
                    item.OnPropertyChanged(nameof(Tracking.Waypoints));
                }
            }
        }

        /// <summary>
        /// When any component is dirty, the tracking itself is marked dirty, so the base update
        /// rewrites its row as well.
        /// </summary>
        protected void Update(IDbConnection connection, Tracking item)
        {
            if (item.HasDirtyComponents)
                item.SetDirty();

            base.Update(connection, new List<Tracking>() { item });

            if (item.HasDirtyComponents)
            {
                using(IDbCommand command = connection.CreateCommand())
                {
                    // Reads the ids of all waypoint rows stored for this tracking. Every waypoint
                    // still in the tracking is removed from that list, and the ids left over are
                    // deleted after saving. If rows 1, 2 and 3 are stored and the tracking holds
                    // 2, 3 and a new waypoint, then 2, 3 and the new one are saved and row 1 is
                    // deleted.
                    command.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
                        command.Column("id"),
                        command.Table("waypoint"),
                        command.Column("id_tracking"),
                        item.Id);

                    DataSet set = new DataSet();
                    command.CreateDataAdapter().Fill(set);

                    List<int> waypointIds = new List<int>();
                    foreach(DataRow row in set.Tables[0].Rows)
                        waypointIds.Add(row.GetInt("id"));

                    List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();
                    foreach (TrackingWaypoint waypoint in item)
                    {
                        waypoints.Add(waypoint);
                        // For a waypoint not yet saved, the removal finds no matching id and
                        // leaves the list unchanged.
                        waypointIds.Remove(waypoint.Id);

                        // New waypoints get the owning tracking assigned before the save.
                        if (!waypoint.HasId)
                            waypoint.Tracking = item;
                    }

                    facade.Save(connection, waypoints);

                    if(waypointIds.Count > 0)
                        facade.Delete<TrackingWaypoint>(connection, waypointIds);
                }
            }

            // New log messages are saved whether or not the waypoints changed.
            if (item.Log != null)
            {
                var newMsgs = item.Log.Where(m => m.HasId == false).ToList();
                logMsgBroker.Save(connection, newMsgs);
            }
        }

        protected override void Update(IDbConnection connection, IReadOnlyCollection<Tracking> items)
        {
            // The batch variant does the same as the single update, with one query covering all
            // dirty trackings. Log messages are saved for all trackings, as in the single
            // update.
            var dirtyItems = items.Where(x => x.HasDirtyComponents).ToList();
            foreach (var x in dirtyItems)
            {
                x.SetDirty();
            }
            base.Update(connection, items);

            // Collects every message of every tracking here; only those without an id are saved
            // below.
            var loggingItems = items.Where(x => x.Log != null).SelectMany(x => x.Log).ToList();

            if (dirtyItems.Count > 0)
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    // A single IN query covers the waypoint rows of all dirty trackings, so ids
                    // left over after the loop belong to waypoints removed from any of them.
                    command.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} IN ({3})",
                        command.Column("id"),
                        command.Table("waypoint"),
                        command.Column("id_tracking"),
                        string.Join(",", dirtyItems.Select(x => x.Id)));

                    DataSet set = new DataSet();
                    command.CreateDataAdapter().Fill(set);

                    List<int> waypointIds = new List<int>();
                    foreach (DataRow row in set.Tables[0].Rows)
                        waypointIds.Add(row.GetInt("id"));

                    List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();
                    foreach (Tracking item in dirtyItems)
                    {

                        foreach (TrackingWaypoint waypoint in item)
                        {
                            waypoints.Add(waypoint);
                            waypointIds.Remove(waypoint.Id);

                            if (!waypoint.HasId)
                                waypoint.Tracking = item;
                        }
                    }

                    facade.Save(connection, waypoints);

                    if (waypointIds.Count > 0)
                        facade.Delete<TrackingWaypoint>(connection, waypointIds);
                }
            }

            if (loggingItems.Count > 0)
            {
                var newMsgs = loggingItems.Where(m => !m.HasId).ToList();
                logMsgBroker.Save(connection, newMsgs);
            }
        }

        /// <summary>
        /// Returns null when no tracking row matches. A tracking without waypoints still yields one
        /// row, because of the LEFT JOIN, with NULL waypoint columns.
        /// </summary>
        public override Tracking Get(IDbConnection connection, int id)
        {
            Stopwatch s = Stopwatch.StartNew();
            Tracking tracking = null;
            DataSet set = null;

            // Enables large selects for this session before the joined query runs.
            MySqlQueryHelper.Execute("SET SESSION SQL_BIG_SELECTS=1;", connection);
            // Tracking and waypoint share column names such as id and duration, so the aliases
            // tracking_id, wp_id and wp_duration carry the values that cannot be told apart
            // otherwise. The tracking id is also written into the subquery that collects origin
            // values from waypoints with meta_tag 16.
            MySqlDataAdapter adapter = new MySqlDataAdapter(string.Format(
                                                @"SELECT *, wp.duration as wp_duration, t.id as tracking_id, wp.id as wp_id,
(SELECT GROUP_CONCAT(DISTINCT waypoint.meta_value) FROM waypoint WHERE waypoint.id_tracking = '{0}' AND waypoint.meta_tag = 16) as origins
FROM tracking t
LEFT JOIN waypoint wp ON wp.id_tracking = t.id
WHERE t.id = '{1}' ORDER BY wp.sequence;", id, id), connection as MySqlConnection);
            set = new DataSet("tracking");
            adapter.Fill(set);

            DataTable table = set.Tables[0];
            // Rows are ordered by sequence, so a repeated waypoint id can only follow itself
            // directly; comparing with the previous id keeps one object per waypoint.
            int lastWpId = -1;

            foreach (DataRow row in table.Rows)
            {
                if (tracking == null)
                {
                    // The first row fills the tracking, and its Id is then reset from the
                    // tracking_id alias.
                    tracking = FillObject(row, connection);
                    tracking.Id = row.GetInt("tracking_id");
                }

                if (!row["wp_id"].Equals(DBNull.Value))
                {
                    int wpId = row.GetInt("wp_id");

                    if (wpId != lastWpId)
                    {
                        TrackingWaypoint waypoint = wpBroker.FillWaypointObject(row, connection);
                        waypoint.Id = wpId;
                        tracking.Add(waypoint);
                        waypoint.MarkAsNotDirty();
                    }

                    lastWpId = wpId;
                }
            }

            // Runs after all waypoints are added, because comments are matched against them; both
            // loaders return early for a null tracking.
            LoadDriverComments(connection, tracking);
            LoadWeighingEvents(tracking);

            s.Stop();
            return tracking;
        }


        /// <summary>
        /// Opens its own connection, stores the loaded messages in the tracking's Log and returns
        /// the same list.
        /// </summary>
        public List<TrackingLogMessage> GetLogMessages(Tracking t)
        {
            using (var connection = facade.GetConnection())
            {
                var logMsgs= logMsgBroker.GetLogMessages(connection, t);
                t.Log = logMsgs;
                return logMsgs;
            }
        }

        #endregion With Waypoints

        #region Special getter

        /// <summary>
        /// Returns ids of trackings whose benchmark_accepted is 0, which GetParameters writes for
        /// false. The reader is closed in the finally block even when reading fails.
        /// </summary>
        public IList<int> GetUnacceptedTrackingIds(IDbConnection connection)
        {
            IDataReader reader = null;
            IList<int> trackingIds = new List<int>();
            try
            {
                reader = MySqlQueryHelper.ExecuteReader(string.Format("SELECT {0} FROM {1} WHERE {2} = 0",
                    "id", "tracking", "benchmark_accepted"), connection, null);

                while (reader.Read())
                {
                    trackingIds.Add((int)reader["id"]);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return trackingIds;
        }

        /// <summary>
        /// Tour must not be null; returns every tracking id of that tour.
        /// </summary>
        public IList<int> GetTrackingIdsForBenchmarkTemplate(IDbConnection connection, Tour tour)
        {
            IDataReader reader = null;
            IList<int> trackingIds = new List<int>();
            try
            {
                reader = MySqlQueryHelper.ExecuteReader(string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
                    "id", "tracking", "id_tour", tour.Id), connection, null);

                while (reader.Read())
                {
                    trackingIds.Add((int)reader["id"]);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return trackingIds;
        }


        /// <summary>
        /// Matches the recorded day by comparing MySQL's dd.mm.yyyy text with ToShortDateString, so
        /// matches depend on the current culture producing that same text. Tour and vehicle filters
        /// are added only when given. Each matching id is then loaded in full through the facade.
        /// </summary>
        public List<Tracking> GetLike(IDbConnection connection, Vehicle vehicle, Tour tour, DateTime recorded)
        {
            List<Tracking> trackings = new List<Tracking>();
            DataSet set = null;

            StringBuilder sql = new StringBuilder("SELECT id FROM tracking WHERE DATE_FORMAT(recorded, '%d.%m.%Y') = '");
            sql.Append(recorded.ToShortDateString());
            sql.Append("'");
            if (tour != null)
                sql.AppendFormat(" AND id_tour = {0}", tour.Id.ToString());
            if (vehicle != null)
                sql.AppendFormat(" AND id_vehicle = {0}", vehicle.Id.ToString());

            MySqlDataAdapter adapter = new MySqlDataAdapter(sql.ToString(), connection as MySqlConnection);
            set = new DataSet("trackings");
            adapter.Fill(set);

            foreach (DataRow row in set.Tables[0].Rows)
            {
                trackings.Add(facade.Get<Tracking>(connection, (int)row["id"]));
            }
            return trackings;
        }

        /// <summary>
        /// BETWEEN includes both bounds. A given fraction matches either the tour's first or its
        /// second fraction.
        /// </summary>
        public List<Tracking> GetLike(IDbConnection connection, DateTime from, DateTime until, Fraction fraction)
        {
            List<Tracking> trackings = new List<Tracking>();
            List<int> trackingIds = new List<int>();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT t.id as tid FROM tracking t " +
                                      "INNER JOIN tour ON t.id_tour = tour.id " +
                                      "WHERE t.recorded BETWEEN ?from AND ?until";

                command.Parameters.Add(MySqlQueryHelper.CreateParam("?from", MySqlDbType.DateTime, from));
                command.Parameters.Add(MySqlQueryHelper.CreateParam("?until", MySqlDbType.DateTime, until));

                if (fraction != null)
                {
                    command.CommandText += " AND (tour.id_first_fraction = ?idFraction OR tour.id_second_fraction = ?idFraction)";
                    command.Parameters.Add(MySqlQueryHelper.CreateParam("?idFraction", MySqlDbType.Int32, fraction.Id));
                }

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        trackingIds.Add(reader.GetInt("tid"));
                    }
                }

                // The ids are all read first and the reader closed before each tracking is loaded,
                // because a MySQL connection cannot run another command while a reader is open on
                // it.
                foreach (int id in trackingIds)
                {
                    trackings.Add(facade.Get<Tracking>(connection, id));
                }
            }
            return trackings;
        }


        /// <summary>
        /// Uses its own connection. The bounds are passed as dates only, which MySQL compares as
        /// midnight, so a tracking recorded at 10:00 on toDate falls outside the range, while all
        /// of fromDate is included.
        /// </summary>
        public IEnumerable<int> GetTrackingIdsOfVehicle(int vehicleId, DateTime fromDate, DateTime toDate)
        {
            List<int> trackingIds = new List<int>();

            using (IDbConnection connection = facade.GetConnection())
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat("SELECT {0} FROM {1} WHERE {2} = '{3}'", "id", "tracking", "id_vehicle", vehicleId);
                sbSql.AppendFormat(" AND {0} BETWEEN '{1}' AND '{2}';", "recorded", fromDate.ToString("yyyy-MM-dd"), toDate.ToString("yyyy-MM-dd"));

                using (IDataReader reader = MySqlQueryHelper.ExecuteReader(sbSql.ToString(), connection, null))
                {
                    while (reader.Read())
                    {
                        trackingIds.Add((int)reader[0]);
                    }
                }
            }

            return trackingIds;
        }

        /// <summary>
        /// Works like GetTrackingIdsOfVehicle but filters by tour, with the same midnight bounds.
        /// </summary>
        public IEnumerable<int> GetTrackingIdsOfTour(int tourId, DateTime fromDate, DateTime toDate)
        {
            List<int> trackingIds = new List<int>();

            using (IDbConnection connection = facade.GetConnection())
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat("SELECT {0} FROM {1} WHERE {2} = '{3}'", "id", "tracking", "id_tour", tourId);
                sbSql.AppendFormat(" AND {0} BETWEEN '{1}' AND '{2}';", "recorded", fromDate.ToString("yyyy-MM-dd"), toDate.ToString("yyyy-MM-dd"));

                using (IDataReader reader = MySqlQueryHelper.ExecuteReader(sbSql.ToString(), connection, null))
                {
                    while (reader.Read())
                    {
                        trackingIds.Add((int)reader[0]);
                    }
                }
            }

            return trackingIds;
        }

        #endregion Special getter
    }
}
