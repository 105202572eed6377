/*
 * Update 96 moves IMEIs off the vehicle table into a new device table. It creates device, plus a
 * device_notification table with three detail tables that share its id, and adds the keys and
 * indexes. It then copies each vehicle's IMEI into a device row linked to that vehicle. The copy
 * must run after the unique indexes exist and before vehicle.imei is dropped, because the drop
 * removes the only source of the data. Afterwards it adds id and id_tour to vehicle_history and
 * records the application type in the system table, announcing each of these steps.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{

    public class DatabaseUpdate96 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate96()
            : base(96)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // The cast assumes a MySQL connection; any other IDbConnection throws
            // InvalidCastException here, before any schema change is made.
            var conn = (MySqlConnection)connection;

            MySqlSchema.CreateTable(conn, "device", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, false, false, null),
                new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, null),
                new ColumnSchema("IMEI", MySqlDbType.Int64, true, false, null),
                new ColumnSchema("id_vehicle", MySqlDbType.Int32, false, false, null)
            }, "id", Engine.InnoDB);

           
            MySqlSchema.CreateTable(conn, "device_notification", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("id_device", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("notification_state", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("creation_date", MySqlDbType.DateTime, true, false, null),
                new ColumnSchema("handled_date", MySqlDbType.DateTime, false, false, null)
            }, "id", Engine.InnoDB);

            // The detail tables generate no ids of their own: each id is the id of the
            // device_notification row it extends, enforced by the foreign keys added below, and as
            // primary key it allows at most one detail row per notification in each table.
            MySqlSchema.CreateTable(conn, "device_notification_message", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("message", MySqlDbType.VarChar, false, false, null)
            }, "id", Engine.InnoDB);

            MySqlSchema.CreateTable(conn, "device_notification_requests", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("request_vehicle_list", MySqlDbType.Bit, true, false, false),
                new ColumnSchema("request_tour_list", MySqlDbType.Bit, true, false, false),
                new ColumnSchema("request_pointroute_list", MySqlDbType.Bit, true, false, false)
            }, "id", Engine.InnoDB);

            MySqlSchema.CreateTable(conn, "device_notification_change_configuration", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("key", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("value", MySqlDbType.LongBlob, true, false, null)
            }, "id", Engine.InnoDB);
            

            // Foreign Keys
            MySqlSchema.AddForeignKey(conn, "device", "id_vehicle", "vehicle", "id", "FK_device_id_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            // Duplicate device names are rejected here. The copy below skips vehicles whose IMEI
            // was already taken and leaves the name empty where an earlier vehicle has it, so the
            // insert violates neither unique index.
            MySqlSchema.AddUnique(conn, "device", "name", "UNIQUE_device_name");
            MySqlSchema.AddUnique(conn, "device", "IMEI", "UNIQUE_device_IMEI");

            // Deleting or changing a device cascades to its notifications, and through the detail
            // tables' foreign keys on to their rows.
            MySqlSchema.AddForeignKey(conn, "device_notification", "id_device", "device", "id", "FK_device_notification_id_device", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddIndex(conn, "device_notification", "notification_state", "INDEX_device_notification_state");
            MySqlSchema.AddIndex(conn, "device_notification", "creation_date", "INDEX_device_notification_creation_date");
            MySqlSchema.AddIndex(conn, "device_notification", "handled_date", "INDEX_device_notification_handled_date");

            MySqlSchema.AddForeignKey(conn, "device_notification_message", "id", "device_notification", "id", "FK_device_notification_message_id_device_notification", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey(conn, "device_notification_requests", "id", "device_notification", "id", "FK_device_notification_requests_id_device_notification", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey(conn, "device_notification_change_configuration", "id", "device_notification", "id", "FK_device_notification_configuration_id_device_notification", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            
            using (var cmd = connection.CreateCommand())
            {
                // All vehicles are loaded into a DataSet in one go, so the same command object can
                // be reused afterwards for the insert, collecting the parameters added in the
                // loop.
                cmd.CommandText = "SELECT id, name, imei FROM vehicle";
                var adapter = cmd.CreateDataAdapter();
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                // imeiList compares IMEIs exactly, while nameList ignores case, so "Truck" and
                // "TRUCK" count as the same name.
                var imeiList = new HashSet<string>();
                var nameList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                var insertCommandBuilder = new StringBuilder();
                insertCommandBuilder.Append("INSERT INTO device (name, IMEI, id_vehicle, last_change) VALUES");

                var index = 0;
                // For example, vehicles (1, "A", "111"), (2, "a", "222") and (3, "B", "111") give
                // two devices: vehicle 1 named A with 111, and vehicle 2 with no name and 222;
                // vehicle 3 is skipped because 111 is taken.
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    var vehicleId = (int)row[0];

                    var imei = row.GetString("imei");
                    var name = row.GetString("name");

                    // A vehicle with a null, empty or whitespace IMEI gets no device, and for a
                    // repeated IMEI only the first vehicle in result order keeps it.
                    if (string.IsNullOrWhiteSpace(imei) || imeiList.Contains(imei))
                    {
                        continue;
                    }
                    else
                    {
                        imeiList.Add(imei);
                    }

                    // A second vehicle with the same name keeps its IMEI and link; its device gets
                    // no name, which the unique name index allows.
                    if (name != null && !nameList.Add(name))
                    {
                        name = null;
                    }

                    // The vehicle id and the current local time go into the SQL text, while name
                    // and IMEI go through numbered parameters; index grows only for appended
                    // tuples, so two kept rows give "(?name0, ?imei0, 1, '…'),(?name1, ?imei1, 2,
                    // '…'),".
                    insertCommandBuilder.AppendFormat("(?name{0}, ?imei{0}, {1}, '{2}'),", index, vehicleId, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.Add(MySqlQueryHelper.CreateParam("?name" + index, MySqlDbType.VarChar, name));
                    cmd.Parameters.Add(MySqlQueryHelper.CreateParam("?imei" + index, MySqlDbType.VarChar, imei));
                    index++;
                }

                // A non-empty imeiList means at least one tuple was appended; with none, no INSERT
                // is issued at all. Every tuple ends in a comma, so the last one has to go before
                // execution.
                if (imeiList.Count > 0)
                {
                    insertCommandBuilder.RemoveLast();

                    // Only the multi-row insert runs inside the transaction; on failure it is
                    // rolled back and the exception rethrown, which stops the update before
                    // vehicle.imei is dropped.
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            cmd.CommandText = insertCommandBuilder.ToString();
                            cmd.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }

            // From here on the IMEI exists only in device, reachable through id_vehicle.
            MySqlSchema.DropColumn(connection, "vehicle", "imei");
            
            OnMessageAnnounced("Füge die Spalte ID in der Tabelle VEHICLE_HISTORY hinzu");
            // vehicle_history first gains an id column, then an id_tour column.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "id", MySqlDbType.Int32, false, true, true, true, null, null);

            OnMessageAnnounced("Füge die Spalte ID_TOUR in der Tabelle VEHICLE_HISTORY hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "id_tour", MySqlDbType.Int32, false, false, false, false, null, null);

            OnMessageAnnounced("Füge den Anwendungstyp in der Systemtabelle hinzu");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Marks the database as belonging to the awm application, stored as an
                // attribute/value pair in the system table.
                cmd.CommandText = "INSERT INTO system (attribute, value) VALUES ('application', 'awm')";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
