/*
 * Adds columns to bin_change_management and collection_tariff, and moves the single planned
 * vehicle of each complaint into a new link table, complaint_planned_vehicle. Execute creates that
 * table, adds a unique key on the complaint and vehicle pair plus two foreign keys, and only then
 * copies rows, so the copied pairs are checked against those constraints. MigrateComplaints reads
 * complaint.planned_vehicle_id on the same connection and writes all pairs in one INSERT. The old
 * column stays here and is dropped by DatabaseUpdate324.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate323 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate323()
            : base(323)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte „bin_change_management.feedback_chipnumber“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "feedback_chipnumber", MySqlDbType.VarChar, false, false, false, false, "NULL", "AFTER feedback");

            OnMessageAnnounced("Tabelle 'complaint_planned_vehicle' wird erstellt...");
            // The INSERT in MigrateComplaints supplies only complaint_id and vehicle_id. The table
            // itself must fill the rest: id as the key column and created through
            // CURRENT_TIMESTAMP.
            List<ColumnSchema> columns = new List<ColumnSchema>(5)
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("complaint_id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("created", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("created_by", MySqlDbType.VarChar)
            };

            MySqlSchema.CreateTable((MySqlConnection)connection, "complaint_planned_vehicle", columns, "id", Zalnetec.Library.Database.MySql.Engine.Default);
            // A complaint can list the same vehicle only once. The migrated data has at most one
            // vehicle per complaint, so the copy cannot break this key.
            MySqlSchema.AddUnique((MySqlConnection)connection, "complaint_planned_vehicle", new List<string> { "complaint_id", "vehicle_id" }, "UNIQUE_complaint_id_vehicle_id");
            // Both actions are Cascade, so a change to a complaint's id or the complaint's removal
            // carries through to its link rows.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint_planned_vehicle", "complaint_id", "complaint", "id", "FK_complaint_planned_vehicle_complaint_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint_planned_vehicle", "vehicle_id", "vehicle", "id", "FK_complaint_planned_vehicle_vehicle_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Migration von bestehenden Reklamationen zu 'complaint_planned_vehicle'...");
            // The migration runs after the constraints exist, so a planned_vehicle_id pointing at
            // a missing vehicle makes the INSERT fail.
            MigrateComplaints(connection);

            OnMessageAnnounced("Füge Spalte „collection_tariff.default_bin_type_id“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "default_bin_type_id", MySqlDbType.Int32, false, false, false, false, "NULL", "AFTER fraction_id");
            // The two ForeignKeyAction arguments differ, NoAction and Cascade, so only one kind of
            // change to a bin_type row cascades to collection_tariff.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_tariff", "default_bin_type_id", "bin_type", "id", "FK_collection_tariff_bin_type_id", Zalnetec.Library.Database.ForeignKeyAction.NoAction, Zalnetec.Library.Database.ForeignKeyAction.Cascade);
        }

        /// <summary>
        /// Copies every non-null complaint.planned_vehicle_id into complaint_planned_vehicle with
        /// one INSERT built from the rows read. Nothing is written when no complaint has a planned
        /// vehicle.
        /// </summary>
        private void MigrateComplaints(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                List<String> tuples = new List<String>();

                command.CommandText = @"SELECT id, planned_vehicle_id
FROM complaint
WHERE planned_vehicle_id IS NOT NULL; ";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The casts expect both columns to come back as Int32. A complaint with id
                        // 7 and vehicle 3 becomes the tuple (7, 3).
                        int complaintId = (int)reader["id"];
                        int vehicleId = (int)reader["planned_vehicle_id"];
                        tuples.Add($"({complaintId}, {vehicleId})");
                    }

                    // The reader must be closed before the same connection can run the INSERT,
                    // because MySQL allows only one open reader per connection.
                    reader.Close();

                    // Returning here avoids an INSERT with an empty VALUES list, which is invalid
                    // SQL.
                    if (tuples.Count == 0) return;

                    // Two complaints give VALUES (7, 3),(9, 3), so all pairs go in a single
                    // statement.
                    command.CommandText = @"INSERT INTO complaint_planned_vehicle (complaint_id, vehicle_id) 
VALUES " + String.Join(",", tuples) + ";";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
