/*
 * Runs database update 256 on MySQL. It adds a self-referencing follow-up key to cluster, then
 * turns the weights kept on tracking rows, in tracking_meta tags 7 and 8, or in waypoint meta tags
 * 7 and 8 into weighing_event rows. It then clears meta tags 9 and 10 and drops the six weight
 * columns from tracking. The migration first makes sure placeholder fraction, tour and vehicle
 * rows exist and assigns them to trackings that lack a vehicle or tour. For each tracking it tries
 * the three weight sources in that order, and at most one of them writes events. Each write step
 * runs in its own transaction that is rolled back and rethrown on failure, so an error stops the
 * update while trackings handled earlier stay committed.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    using zalnetec.awm.Transport.Trackings;

    /// <summary>
    /// One versioned schema and data update. All work happens in Execute on the connection the base
    /// class passes in.
    /// </summary>
    public class DatabaseUpdate256 : DatabaseUpdate
    {
        public DatabaseUpdate256() : base(256)
        {
        }

        /// <summary>
        /// The order of steps matters: UpdateWeighingEvents reads the first_fraction_weight_* and
        /// second_fraction_weight_* columns, so it must finish before the DropColumn calls below
        /// remove them.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte FOLLOW_UP_CLUSTER zur Tabelle CLUSTER hinzu");
            // The new column is nullable with a NULL default, so existing cluster rows start with
            // no follow-up cluster.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "follow_up_cluster_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // Makes the column a foreign key into the same cluster table, so a cluster can point
            // to another cluster row. The connection is cast with "as" because this helper is
            // called with a MySqlConnection.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster", "follow_up_cluster_id", "cluster", "id", "FK_cluster_follow_up_cluster_id", ForeignKeyAction.SetNull, ForeignKeyAction.Cascade);

            OnMessageAnnounced("WEIGHING_EVENTS-, TRACKING-, TRACKING_META- und WAYPOINT-Tabelle wird bereinigt");
            // Must run while the six weight columns still exist; it reads them for every tracking
            // row.
            UpdateWeighingEvents(connection);

            OnMessageAnnounced("FIRST_FRACTION_WEIGHT_SUM- und SECOND_FRACTION_WEIGHT_SUM-Einträge in der TRACKING_META- und WAYPOINT-Tabelle werden bereinigt");
            DeleteWeighingSums(connection);

            OnMessageAnnounced("Lösche Spalte FIRST_FRACTION_WEIGHT_1 aus der TRACKING-Tabelle");
            // The weight columns are dropped only after their values have been moved into
            // weighing_event rows or zeroed by UpdateWeighingEvents.
            MySqlSchema.DropColumn(connection, "tracking", "first_fraction_weight_1");
            OnMessageAnnounced("Lösche Spalte FIRST_FRACTION_WEIGHT_2 aus der TRACKING-Tabelle");
            MySqlSchema.DropColumn(connection, "tracking", "first_fraction_weight_2");
            OnMessageAnnounced("Lösche Spalte FIRST_FRACTION_WEIGHT_3 aus der TRACKING-Tabelle");
            MySqlSchema.DropColumn(connection, "tracking", "first_fraction_weight_3");

            OnMessageAnnounced("Lösche Spalte SECOND_FRACTION_WEIGHT_1 aus der TRACKING-Tabelle");
            MySqlSchema.DropColumn(connection, "tracking", "second_fraction_weight_1");
            OnMessageAnnounced("Lösche Spalte SECOND_FRACTION_WEIGHT_2 aus der TRACKING-Tabelle");
            MySqlSchema.DropColumn(connection, "tracking", "second_fraction_weight_2");
            OnMessageAnnounced("Lösche Spalte SECOND_FRACTION_WEIGHT_3 aus der TRACKING-Tabelle");
            MySqlSchema.DropColumn(connection, "tracking", "second_fraction_weight_3");
        }

        /// <summary>
        /// Removes every tracking_meta row with meta tag 9 or 10 and keeps waypoints that carry
        /// those tags, resetting their tag to 0 and their value to null. Both statements share one
        /// transaction, so on any error neither change stays and the exception is rethrown.
        /// </summary>
        private void DeleteWeighingSums(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    var deleteMetas = $"DELETE FROM tracking_meta WHERE meta_tag IN (9,10);";
                    command.CommandText = deleteMetas;
                    command.ExecuteNonQuery();

                    // Waypoints are kept as position data; only their meta tag and meta value are
                    // cleared.
                    var updateWaypoints = $"UPDATE waypoint SET meta_tag = 0, meta_value = null WHERE meta_tag IN (9,10);";
                    command.CommandText = updateWaypoints;
                    command.ExecuteNonQuery();

                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }

            }
        }

        /// <summary>
        /// Moves weighing data into weighing_event rows. It first ensures placeholder fraction,
        /// tour and vehicle rows and fills missing vehicle and tour references in tracking with
        /// them. It then loads all trackings and, for each one, writes type-1 events from the first
        /// source that has data: the weight columns, then tracking_meta tags 7 and 8, then waypoint
        /// tags 7 and 8. A single command object is reused for every statement; each reader is
        /// closed before the next statement runs.
        /// </summary>
        private void UpdateWeighingEvents(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                // Datensätze abfragen:

                int unknownFractionId = -1;

                // LIKE with no wildcard matches only rows whose name equals the placeholder name.
                // If several rows match, the loop keeps the id of the last one read.
                command.CommandText = $"SELECT * FROM fraction WHERE name LIKE 'Unbekannte Fraktion';";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        unknownFractionId = (int)reader["id"];
                    }
                }
                // -1 is the "not found" marker, so the placeholder fraction is created only when
                // no row matched.
                if (unknownFractionId == -1)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // unknownFractionId takes the value GetNextId returns before the
                            // insert. The INSERT itself names no id column.
                            unknownFractionId = connection.GetNextId("fraction");
                            var insert = $"INSERT INTO fraction " +
                                $"(name, last_change) VALUES " +
                                $"('Unbekannte Fraktion', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}')";
                            command.CommandText = insert;
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

                // unknownTourFractionId stays null when the placeholder tour is missing or its
                // id_first_fraction is NULL. The check below uses it.
                int unknowTourId = -1;
                int? unknownTourFractionId = null;
                command.CommandText = $"SELECT * FROM tour WHERE name LIKE 'Unbekannte Tour';";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        unknowTourId = (int)reader["id"];
                        if (reader["id_first_fraction"] != DBNull.Value) unknownTourFractionId = (int)reader["id_first_fraction"];
                    }
                }
                // A missing placeholder tour is created with the placeholder fraction as its first
                // fraction. If it exists but its first fraction is NULL or a different id, the
                // else branch points it at the placeholder fraction. Either way, unknowTourId ends
                // up set to the tour's id.
                if (unknowTourId == -1)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            unknowTourId = connection.GetNextId("tour");

                            var insert = $"INSERT INTO tour (" +
                                $"name, last_change, id_first_fraction) " +
                                $"VALUES ('Unbekannte Tour', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}', '{unknownFractionId}')";
                            command.CommandText = insert;
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                else if (!unknownTourFractionId.HasValue || unknownTourFractionId.Value != unknownFractionId)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var update = $"UPDATE tour " +
                                $"SET id_first_fraction = {unknownFractionId} " +
                                $"WHERE id = {unknowTourId}";
                            command.CommandText = update;
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

                // Same lookup-or-create pattern for the placeholder vehicle. Its plate is set to
                // the same text as its name.
                int unknownVehicleId = -1;
                command.CommandText = $"SELECT * FROM vehicle WHERE name LIKE 'Unbekanntes Fahrzeug';";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        unknownVehicleId = (int)reader["id"];
                    }
                }
                if (unknownVehicleId == -1)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            unknownVehicleId = connection.GetNextId("vehicle");
                            var insert = $"INSERT INTO vehicle " +
                                $"(name, last_change, plate) VALUES " +
                                $"('Unbekanntes Fahrzeug', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}', 'Unbekanntes Fahrzeug')";
                            command.CommandText = insert;
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

                // Every tracking without a vehicle or tour now points at the placeholders, so each
                // event written later has both ids. Both updates share one transaction.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var update = $"UPDATE tracking " +
                            $"SET id_vehicle = {unknownVehicleId} " +
                            $"WHERE id_vehicle IS NULL";
                        command.CommandText = update;
                        command.ExecuteNonQuery();

                        update = $"UPDATE tracking " +
                            $"SET id_tour = {unknowTourId} " +
                            $"WHERE id_tour IS NULL";
                        command.CommandText = update;
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }

                // All trackings are read into memory first because the loop below runs further
                // commands on the same command and connection. That cannot happen while this
                // reader is still open.
                var trackings = new List<Tracking>();
                command.CommandText = $"SELECT * FROM tracking;";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var trackingId = (int)reader["id"];
                        // These DBNull fallbacks give the same placeholder ids that the updates
                        // above already stored.
                        var vehicleId = reader["id_vehicle"].GetType() != typeof(DBNull) ? (int)reader["id_vehicle"] : unknownVehicleId;
                        var tourId = reader["id_tour"].GetType() != typeof(DBNull) ? (int)reader["id_tour"] : unknowTourId;
                        // A NULL recorded time becomes DateTime.MinValue below. It is only used as
                        // the fallback time when a tracking has no waypoints.
                        var recorded = reader["recorded"].GetType() == typeof(DBNull) ? (MySqlDateTime?)null : (MySqlDateTime)reader["recorded"];

                        // A NULL weight is read as 0, and 0 counts as "no weighing" in every check
                        // further down.
                        var firstFractionWeight1 = reader["first_fraction_weight_1"].GetType() != typeof(DBNull) ? (double)reader["first_fraction_weight_1"] : 0;
                        var firstFractionWeight2 = reader["first_fraction_weight_2"].GetType() != typeof(DBNull) ? (double)reader["first_fraction_weight_2"] : 0;
                        var firstFractionWeight3 = reader["first_fraction_weight_3"].GetType() != typeof(DBNull) ? (double)reader["first_fraction_weight_3"] : 0;

                        var secondFractionWeight1 = reader["second_fraction_weight_1"].GetType() != typeof(DBNull) ? (double)reader["second_fraction_weight_1"] : 0;
                        var secondFractionWeight2 = reader["second_fraction_weight_2"].GetType() != typeof(DBNull) ? (double)reader["second_fraction_weight_2"] : 0;
                        var secondFractionWeight3 = reader["second_fraction_weight_3"].GetType() != typeof(DBNull) ? (double)reader["second_fraction_weight_3"] : 0;

                        trackings.Add(new Tracking
                        {
                            Id = trackingId,
                            VehicleId = vehicleId,
                            TourId = tourId,
                            Recorded = recorded?.GetDateTime() ?? DateTime.MinValue,
                            FirstFractionWeight1 = firstFractionWeight1,
                            FirstFractionWeight2 = firstFractionWeight2,
                            FirstFractionWeight3 = firstFractionWeight3,
                            SecondFractionWeight1 = secondFractionWeight1,
                            SecondFractionWeight2 = secondFractionWeight2,
                            SecondFractionWeight3 = secondFractionWeight3,
                        });
                    }
                }

                // Captures the highest weighing_event id before any insert in this run, or 0 for
                // an empty table. The duplicate check below only looks at ids up to this value.
                // Events inserted for one tracking therefore do not make a later tracking with the
                // same vehicle, tour and day look migrated already.
                command.CommandText = "SELECT IFNULL(MAX(id), 0) FROM weighing_event;";
                var lastExistingEventId = Convert.ToInt64(command.ExecuteScalar());

                // Gewiegte Fahrzeuge verarbeiten:
                foreach (var tracking in trackings)
                {
                    // Letzemn verfügbaren Waypoint bestimmen:
                    TrackingWaypoint lastWaypoint = null;
                    // Fetches the tracking's most recent waypoint of any type. LIMIT 1 means the
                    // loop body runs at most once.
                    command.CommandText = $"SELECT * FROM waypoint WHERE id_tracking = {tracking.Id} ORDER BY time DESC LIMIT 1;";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var time = (MySqlDateTime)reader["time"];
                            var latitude = reader["latitude"].GetType() != typeof(DBNull) ? (double)reader["latitude"] : 0;
                            var longitude = reader["longitude"].GetType() != typeof(DBNull) ? (double)reader["longitude"] : 0;

                            lastWaypoint = new TrackingWaypoint
                            {
                                Time = (DateTime)time,
                                Latitude = latitude,
                                Longitude = longitude,
                            };
                        }
                    }
                    // With no waypoint at all, the fallback uses the tracking's recorded time at
                    // coordinates 0, 0. If recorded was NULL, that time is DateTime.MinValue.
                    if (lastWaypoint is null)
                    {
                        lastWaypoint = new TrackingWaypoint
                        {
                            Time = tracking.Recorded,
                            Latitude = 0,
                            Longitude = 0,
                        };
                    }

                    var eventIds = new List<int>();
                    // The day is matched by text: the time column must contain the yyyy-MM-dd
                    // string of the last waypoint's day. The id limit restricts the check to
                    // events that existed before this run.
                    command.CommandText = "SELECT id FROM weighing_event " +
                        $"WHERE vehicle_id = {tracking.VehicleId} " +
                        $"AND tour_id = {tracking.TourId} " +
                        $"AND time LIKE '%{lastWaypoint.Time:yyyy-MM-dd}%' " +
                        $"AND id <= {lastExistingEventId} " +
                        "AND weighing_event_type = 1;";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = (int)reader["id"];
                            eventIds.Add(id);
                        }
                    }

                    // A tracking that already had a type-1 weighing event for this vehicle and
                    // tour on the same day before this run counts as migrated. Only its old weight
                    // columns and the meta tags 7 and 8 are cleared, with no new events written,
                    // so running the update again does not add duplicate events.
                    if (eventIds.Any())
                    {
                        using (var transaction = connection.BeginTransaction())
                        {
                            try
                            {
                                var updateTracking = "UPDATE tracking SET " +
                                    "first_fraction_weight_1 = 0, " +
                                    "first_fraction_weight_2 = 0, " +
                                    "first_fraction_weight_3 = 0, " +
                                    "second_fraction_weight_1 = 0, " +
                                    "second_fraction_weight_2 = 0, " +
                                    "second_fraction_weight_3 = 0 " +
                                    $"WHERE id = {tracking.Id};";
                                command.CommandText = updateTracking;
                                command.ExecuteNonQuery();

                                var deleteMetas = "DELETE FROM tracking_meta " +
                                    $"WHERE tracking_id = {tracking.Id} " +
                                    "AND meta_tag IN (7,8);";
                                command.CommandText = deleteMetas;
                                command.ExecuteNonQuery();

                                var updateWaypoints = "UPDATE waypoint SET meta_tag = 0, meta_value = null " +
                                    $"WHERE id_tracking = {tracking.Id} AND meta_tag IN (7,8);";
                                command.CommandText = updateWaypoints;
                                command.ExecuteNonQuery();

                                transaction.Commit();
                                // The commit runs before continue. Leaving the using block
                                // afterwards only disposes a transaction that is already
                                // committed.
                                continue;
                            }
                            catch (Exception)
                            {
                                transaction.Rollback();
                                throw;
                            }

                        }
                    }

                    // Resolves the two fraction ids for this tracking's tour. A NULL first
                    // fraction becomes the placeholder fraction, and a NULL second fraction
                    // becomes 0.
                    var weighingTourFractionId = 0;
                    var weighingTourBackupFractionId = 0;
                    command.CommandText = $"SELECT * FROM tour WHERE id = {tracking.TourId};";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            weighingTourFractionId = reader["id_first_fraction"].GetType() != typeof(DBNull) ? (int)reader["id_first_fraction"] : unknownFractionId;
                            weighingTourBackupFractionId = reader["id_second_fraction"].GetType() != typeof(DBNull) ? (int)reader["id_second_fraction"] : 0;
                        }
                    }

                    // A tour with no second fraction books second-fraction weights to its first
                    // fraction. Example: first 4 and second NULL gives 4 for both.
                    if (weighingTourBackupFractionId == 0) weighingTourBackupFractionId = weighingTourFractionId;
                    // Both values stay 0 when no tour row with this id was read. The exception is
                    // thrown outside any transaction and ends the whole update.
                    if (weighingTourFractionId == 0 && weighingTourBackupFractionId == 0) throw new Exception($"Die Tour mit der ID {tracking.TourId} besitzt keine Fraktion!");

                    // Case 1: at least one weight column is non-zero. This branch always ends in
                    // continue or a rethrow, so the tracking_meta and waypoint-tag cases below run
                    // only when all six weights are 0.
                    if (tracking.FirstFractionWeight1 != 0 || tracking.SecondFractionWeight1 != 0 ||
                        tracking.FirstFractionWeight2 != 0 || tracking.SecondFractionWeight2 != 0 ||
                        tracking.FirstFractionWeight3 != 0 || tracking.SecondFractionWeight3 != 0)
                    {
                        #region tracks with weights in tracking have waypoints for each weighing

                        // The number of non-zero weights per fraction tells GetTrackingWaypoint
                        // how to map each weight onto the type-7 waypoints.
                        var countWeighingsFirst = 0;
                        var countWeighingsSecond = 0;
                        if (tracking.FirstFractionWeight1 != 0) countWeighingsFirst++;
                        if (tracking.FirstFractionWeight2 != 0) countWeighingsFirst++;
                        if (tracking.FirstFractionWeight3 != 0) countWeighingsFirst++;
                        if (tracking.SecondFractionWeight1 != 0) countWeighingsSecond++;
                        if (tracking.SecondFractionWeight2 != 0) countWeighingsSecond++;
                        if (tracking.SecondFractionWeight3 != 0) countWeighingsSecond++;

                        var waypoints = new List<TrackingWaypoint>();
                        // Type-7 waypoints ordered by time, the candidates for the time and
                        // position of each weighing.
                        command.CommandText = $"SELECT * FROM waypoint WHERE id_tracking = {tracking.Id} AND type = 7 ORDER BY time;";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var time = (MySqlDateTime)reader["time"];
                                var latitude = reader["latitude"].GetType() != typeof(DBNull) ? (double)reader["latitude"] : 0;
                                var longitude = reader["longitude"].GetType() != typeof(DBNull) ? (double)reader["longitude"] : 0;

                                waypoints.Add(new TrackingWaypoint
                                {
                                    Time = (DateTime)time,
                                    Latitude = latitude,
                                    Longitude = longitude,
                                });
                            }
                        }

                        using (var transaction = connection.BeginTransaction())
                        {
                            try
                            {
                                // One INSERT statement is appended per non-zero weight, and all of
                                // them are sent as a single command text separated by semicolons.
                                // The branch condition guarantees at least one statement.
                                var sb = new StringBuilder();
                                var insert = "INSERT INTO weighing_event (time, vehicle_id, tour_id, weight_net, weighing_event_type, latitude, longitude, fraction_id) VALUES ";
                                // weightNumber is the 1-based position of a weight among the
                                // non-zero weights of its fraction, not the column number.
                                // Example: first-fraction weights 0, 12.5 and 3 give numbers 1 and
                                // 2 to the second and third columns.
                                var weightNumber = 0;

                                if (tracking.FirstFractionWeight1 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(1, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    // Time and coordinates come from the chosen waypoint, the net
                                    // weight from the column. Numbers are formatted with the
                                    // invariant culture, so a weight of 12.5 is written with a
                                    // decimal point whatever the machine's culture.
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.FirstFractionWeight1.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourFractionId});"));
                                }
                                if (tracking.FirstFractionWeight2 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(1, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.FirstFractionWeight2.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourFractionId});"));
                                }
                                if (tracking.FirstFractionWeight3 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(1, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.FirstFractionWeight3.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourFractionId});"));
                                }
                                // The numbering restarts for the second fraction because
                                // GetTrackingWaypoint offsets second-fraction positions by
                                // countWeighingsFirst.
                                weightNumber = 0;
                                if (tracking.SecondFractionWeight1 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(2, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    // Second-fraction weights are booked to the tour's second
                                    // fraction, which falls back to the first fraction when the
                                    // tour has none.
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.SecondFractionWeight1.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourBackupFractionId});"));
                                }
                                if (tracking.SecondFractionWeight2 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(2, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.SecondFractionWeight2.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourBackupFractionId});"));
                                }
                                if (tracking.SecondFractionWeight3 != 0)
                                {
                                    var waypoint = GetTrackingWaypoint(2, ++weightNumber, countWeighingsFirst, countWeighingsSecond, waypoints, lastWaypoint);
                                    sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {tracking.SecondFractionWeight3.ToString(CultureInfo.InvariantCulture)}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {weighingTourBackupFractionId});"));
                                }
                                command.CommandText = sb.ToString();
                                command.ExecuteNonQuery();

                                // Zeroing the columns in the same transaction as the inserts means
                                // a committed tracking no longer has non-zero weights.
                                var updateTracking = "UPDATE tracking SET " +
                                    "first_fraction_weight_1 = 0, " +
                                    "first_fraction_weight_2 = 0, " +
                                    "first_fraction_weight_3 = 0, " +
                                    "second_fraction_weight_1 = 0, " +
                                    "second_fraction_weight_2 = 0, " +
                                    "second_fraction_weight_3 = 0 " +
                                    $"WHERE id = {tracking.Id};";
                                command.CommandText = updateTracking;
                                command.ExecuteNonQuery();

                                // Tags 7 and 8 are removed from tracking_meta and waypoints as
                                // well, so their values are not turned into events a second time.
                                var deleteMetas = "DELETE FROM tracking_meta " +
                                    $"WHERE tracking_id = {tracking.Id} " +
                                    "AND meta_tag IN (7,8);";
                                command.CommandText = deleteMetas;
                                command.ExecuteNonQuery();

                                var updateWaypoints = "UPDATE waypoint SET meta_tag = 0, meta_value = null " +
                                    $"WHERE id_tracking = {tracking.Id} AND meta_tag IN (7,8);";
                                command.CommandText = updateWaypoints;
                                command.ExecuteNonQuery();

                                transaction.Commit();
                                continue;
                            }
                            catch (Exception)
                            {
                                transaction.Rollback();
                                throw;
                            }
                        }

                        #endregion
                    }

                    // falls keine Waypoints vorhanden sind, nutze timestamp aus TRackingMetaData:
                    var trackingMetaDataList = new List<TrackingMetaData>();
                    // Case 2: all six weights are 0, so the weights are taken from tracking_meta
                    // rows with tags 7 and 8, ordered by time.
                    command.CommandText = $"SELECT * FROM tracking_meta " +
                        $"WHERE tracking_id = {tracking.Id} AND meta_tag IN (7,8) " +
                        $"ORDER BY time;";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var time = (MySqlDateTime)reader["time"];
                            var metaTag = (MetaTag)reader["meta_tag"];
                            // A NULL value becomes "0". A comma is replaced by a point before
                            // parsing, so "12,5" is stored as "12.5". Text that does not parse
                            // becomes "0".
                            var metaValue = reader["meta_value"].GetType() != typeof(DBNull) ? (string)reader["meta_value"] : "0";

                            trackingMetaDataList.Add(new TrackingMetaData
                            {
                                Time = (DateTime)time,
                                MetaTag = metaTag,
                                MetaValue = double.TryParse(metaValue.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedMetaValue) ? parsedMetaValue.ToString(CultureInfo.InvariantCulture) : "0",
                            });
                        }
                    }

                    // The list is never null here, so this is true exactly when at least one tag-7
                    // or tag-8 entry was read.
                    if ((trackingMetaDataList?.Any()).GetValueOrDefault())
                    {
                        var waypoints = new List<TrackingWaypoint>();
                        command.CommandText = $"SELECT * FROM waypoint WHERE id_tracking = {tracking.Id} AND type = 7 ORDER BY time;";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var time = (MySqlDateTime)reader["time"];
                                var latitude = reader["latitude"].GetType() != typeof(DBNull) ? (double)reader["latitude"] : 0;
                                var longitude = reader["longitude"].GetType() != typeof(DBNull) ? (double)reader["longitude"] : 0;

                                waypoints.Add(new TrackingWaypoint
                                {
                                    Time = (DateTime)time,
                                    Latitude = latitude,
                                    Longitude = longitude,
                                });
                            }
                        }

                        using (var transaction = connection.BeginTransaction())
                        {
                            try
                            {
                                var sb = new StringBuilder();
                                var insert = "INSERT INTO weighing_event (time, vehicle_id, tour_id, weight_net, weighing_event_type, latitude, longitude, fraction_id) VALUES ";
                                foreach (var trackingMetaData in trackingMetaDataList)
                                {
                                    // The nearest type-7 waypoint only supplies the coordinates.
                                    // The event time is the meta entry's own time.
                                    var waypoint = GetTrackingWaypoint(trackingMetaData, waypoints, lastWaypoint);
                                    // MetaValue was normalized to invariant number text when read,
                                    // so it is written unquoted as weight_net.
                                    // DUMP_WEIGHT_SECOND_FRACTION entries go to the second
                                    // fraction and all other entries go to the first.
                                    sb.Append(string.Format($"{insert} ('{trackingMetaData.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {trackingMetaData.MetaValue}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {(trackingMetaData.MetaTag == MetaTag.DUMP_WEIGHT_SECOND_FRACTION ? weighingTourBackupFractionId : weighingTourFractionId)});"));
                                }
                                command.CommandText = sb.ToString();
                                command.ExecuteNonQuery();

                                // Only meta rows and waypoint tags are cleared here; the weight
                                // columns are already 0 in this case.
                                var deleteMetas = "DELETE FROM tracking_meta " +
                                    $"WHERE tracking_id = {tracking.Id} " +
                                    "AND meta_tag IN (7,8);";
                                command.CommandText = deleteMetas;
                                command.ExecuteNonQuery();

                                var updateWaypoints = "UPDATE waypoint SET meta_tag = 0, meta_value = null " +
                                    $"WHERE id_tracking = {tracking.Id} AND meta_tag IN (7,8);";
                                command.CommandText = updateWaypoints;
                                command.ExecuteNonQuery();

                                transaction.Commit();
                                continue;
                            }
                            catch (Exception)
                            {
                                transaction.Rollback();
                                throw;
                            }
                        }
                    }

                    // falls auch keine TRackingMetaData vorhanden sind, nutze Waypoint-Daten:
                    {
                        var waypoints = new List<TrackingWaypoint>();
                        // Case 3: no tracking_meta tag 7 or 8 exists for this tracking, so the
                        // values are read from waypoints that carry those tags themselves. Each
                        // waypoint gives its own time, position and value.
                        command.CommandText = $"SELECT * FROM waypoint WHERE id_tracking = {tracking.Id} AND meta_tag IN (7,8) ORDER BY time;";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var time = (MySqlDateTime)reader["time"];
                                var latitude = reader["latitude"].GetType() != typeof(DBNull) ? (double)reader["latitude"] : 0;
                                var longitude = reader["longitude"].GetType() != typeof(DBNull) ? (double)reader["longitude"] : 0;
                                var metaTag = (MetaTag)reader["meta_tag"];
                                var metaValue = reader["meta_value"].GetType() != typeof(DBNull) ? (string)reader["meta_value"] : "0";

                                waypoints.Add(new TrackingWaypoint
                                {
                                    Time = (DateTime)time,
                                    Latitude = latitude,
                                    Longitude = longitude,
                                    MetaTag = metaTag,
                                    MetaValue = double.TryParse(metaValue.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedMetaValue) ? parsedMetaValue.ToString(CultureInfo.InvariantCulture) : "0",
                                });
                            }
                        }

                        // When no such waypoint exists either, nothing is written or changed for
                        // this tracking and the loop moves on.
                        if ((waypoints?.Any()).GetValueOrDefault())
                        {
                            using (var transaction = connection.BeginTransaction())
                            {
                                try
                                {
                                    var sb = new StringBuilder();
                                    var insert = "INSERT INTO weighing_event (time, vehicle_id, tour_id, weight_net, weighing_event_type, latitude, longitude, fraction_id) VALUES ";
                                    foreach (var waypoint in waypoints)
                                    {
                                        sb.Append(string.Format($"{insert} ('{waypoint.Time:yyyy-MM-dd HH:mm:ss}', {tracking.VehicleId}, {tracking.TourId}, {waypoint.MetaValue}, 1, {waypoint.Latitude.ToString(CultureInfo.InvariantCulture)}, {waypoint.Longitude.ToString(CultureInfo.InvariantCulture)}, {(waypoint.MetaTag == MetaTag.DUMP_WEIGHT_SECOND_FRACTION ? weighingTourBackupFractionId : weighingTourFractionId)});"));
                                    }
                                    command.CommandText = sb.ToString();
                                    command.ExecuteNonQuery();

                                    // Only the waypoint tags need clearing. This case is reached
                                    // only when the tracking has no tag-7 or tag-8 rows in
                                    // tracking_meta.
                                    var updateWaypoints = "UPDATE waypoint SET meta_tag = 0, meta_value = null " +
                                        $"WHERE id_tracking = {tracking.Id} AND meta_tag IN (7,8);";
                                    command.CommandText = updateWaypoints;
                                    command.ExecuteNonQuery();

                                    transaction.Commit();
                                    continue;
                                }
                                catch (Exception)
                                {
                                    transaction.Rollback();
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the waypoint for one weight from the time-ordered type-7 waypoints, by position.
        /// The fallback waypoint is used whenever the number of waypoints does not match the number
        /// of weights.
        /// </summary>
        private TrackingWaypoint GetTrackingWaypoint(int fractionNumber, int weightNumber, int countWeighingsFirst, int countWeighingsSecond, List<TrackingWaypoint> waypoints, TrackingWaypoint defaultTrackingWaypoint)
        {
            // With no type-7 waypoints every weight takes the tracking's last waypoint, or the
            // recorded-time fallback.
            if (!waypoints.Any()) return defaultTrackingWaypoint;

            // When the type-7 waypoints match the total number of non-zero weights, the first
            // fraction's weights take the first waypoints in order and the second fraction's
            // weights follow them. Examples: first fraction, weight 2 gives index 1. Second
            // fraction, weight 1 gives index countWeighingsFirst.
            if (waypoints.Count == countWeighingsFirst + countWeighingsSecond) return waypoints[(fractionNumber == 2 ? countWeighingsFirst : 0) + weightNumber - 1];
            // Otherwise the waypoints may cover just this fraction. Example: 2 first-fraction and
            // 1 second-fraction weights with 2 waypoints gives first weights indexes 0 and 1,
            // while the second-fraction weight gets the default because 2 is not 1. When both
            // fractions have the same count and it matches, both map onto the same waypoints.
            if (waypoints.Count == (fractionNumber == 2 ? countWeighingsSecond : countWeighingsFirst)) return waypoints[weightNumber - 1];

            // Any other count, such as 3 waypoints for 2 weights in total, gives the default
            // waypoint.
            return defaultTrackingWaypoint;
        }

        /// <summary>
        /// Picks the type-7 waypoint closest in time to a meta entry, or the default when there are
        /// none.
        /// </summary>
        private TrackingWaypoint GetTrackingWaypoint(TrackingMetaData trackingMetaData, List<TrackingWaypoint> waypoints, TrackingWaypoint defaultTrackingWaypoint)
        {
            if (!waypoints.Any()) return defaultTrackingWaypoint;

            // Uses the absolute tick difference. Example: waypoints at 10:00 and 10:20 with a meta
            // time of 10:08 give 10:00. OrderBy is stable and the list is ordered by time, so on a
            // tie (meta at 10:10) the earlier waypoint wins.
            return waypoints.OrderBy(wp => Math.Abs((wp.Time - trackingMetaData.Time).Ticks)).First();
        }

        /// <summary>
        /// In-memory copy of one tracking row with NULLs already replaced. The vehicle and tour ids
        /// fall back to the placeholders, weights to 0 and the recorded time to DateTime.MinValue.
        /// </summary>
        class Tracking
        {
            public int Id { get; set; }
            public int VehicleId { get; set; }
            public int TourId { get; set; }
            public DateTime Recorded { get; set; }
            /// <summary>
            /// A value of 0 means no weighing in this slot; only non-zero weights become events.
            /// </summary>
            public double FirstFractionWeight1 { get; set; }
            public double FirstFractionWeight2 { get; set; }
            public double FirstFractionWeight3 { get; set; }
            public double SecondFractionWeight1 { get; set; }
            public double SecondFractionWeight2 { get; set; }
            public double SecondFractionWeight3 { get; set; }
        }

        /// <summary>
        /// A tracking_meta entry with tag 7 or 8. MetaValue holds invariant number text, or "0"
        /// when the stored value was NULL or could not be parsed.
        /// </summary>
        class TrackingMetaData
        {
            public DateTime Time { get; set; }
            public MetaTag MetaTag { get; set; }
            public string MetaValue { get; set; }
        }
    }
}
