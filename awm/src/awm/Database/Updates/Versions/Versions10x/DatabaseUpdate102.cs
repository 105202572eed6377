/*
 * Schema update 102 adds execution and planning fields to mission_list and mission_stop, reshapes
 * the link between them and gives every stop a unique binary guid. Execute runs strictly in
 * sequence. id_mission_list is made nullable before its foreign key is rebuilt with a SetNull
 * action, and each fraction, customer and vehicle reference gets its column before its key. The
 * guid column is filled row by row before the unique index goes on it. Finally
 * device_notification_requests is emptied and gets a bit column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate102 : DatabaseUpdate
    {
        public DatabaseUpdate102() : base(102)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge die Spalte 'execution_state' in der Tabelle MISSON_LIST hinzu");
            // The integer state columns pass a bare "0" as trailing string, while the timestamp
            // columns below pass a quoted datetime literal.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "execution_state", MySqlDbType.Int16, false, false, false, false, "0");

            OnMessageAnnounced("Füge die Spalte 'execution_date' in der Tabelle MISSION_LIST hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "execution_date", MySqlDbType.Timestamp, false, false, false, false, "'2014-01-01 00:00:00'");

            OnMessageAnnounced("Füge die Spalte 'planned_date' in der Tabelle MISSION_LIST hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "planned_date", MySqlDbType.Timestamp, false, false, false, false, "'2014-01-01 00:00:00'");

            OnMessageAnnounced("Füge die Spalte 'execution_state' in der Tabelle MISSON_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "execution_state", MySqlDbType.Int16, false, false, false, false, "0");

            OnMessageAnnounced("Füge die Spalte 'execution_date' in der Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "execution_date", MySqlDbType.Timestamp, false, false, false, false, "'2014-01-01 00:00:00'");

            OnMessageAnnounced("Füge die Spalte 'planned_date' in der Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "planned_date", MySqlDbType.Timestamp, false, false, false, false, "'2014-01-01 00:00:00'");

            OnMessageAnnounced("Füge die Spalte 'due_date' in der Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "due_date", MySqlDbType.Timestamp, false, false, false, false, "'2014-01-01 00:00:00'");

            OnMessageAnnounced("Füge die Spalte 'begin_time' in der Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "begin_time", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge die Spalte 'end_time' in der Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "end_time", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte REFERENCE_NUMBER zur Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "reference_number", MySqlDbType.VarChar, false, false, false, false, null);

            OnMessageAnnounced("MISSION_STOP.ID_MISSION_LIST darf NULL sein");
            // Modify must run before the key is rebuilt, because MySQL rejects a SET NULL action
            // on a column declared NOT NULL.
            MySqlSchema.Modify(connection, "mission_stop", "id_mission_list", MySqlDbType.Int32, false, "NULL");
            // The old key is dropped first because the new one reuses the name
            // FK_mission_stop_list, and a constraint name cannot exist twice.
            MySqlSchema.DropForeignKey(connection, "mission_stop", "FK_mission_stop_list");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_stop", "id_mission_list", "mission_list", "id", "FK_mission_stop_list", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Spalte MISSION_STOP.POSITION wird entfernt");
            // The stored position values are lost here; nothing copies them into the
            // execution_position column added next.
            MySqlSchema.DropColumn(connection, "mission_stop", "position");

            OnMessageAnnounced("Spalte MISSION_STOP.EXECUTION_POSITION wird hinzugefügt");
            // execution_position is the only column in this update that passes true as its first
            // flag.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "execution_position", MySqlDbType.Int64, true, false, true, false, "0");

            OnMessageAnnounced("Spalte MISSION_STOP.EXECUTION_BEGIN wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "execution_begin", MySqlDbType.DateTime, false, false, false, false, null);

            OnMessageAnnounced("Spalte MISSION_STOP.EXECUTION_END wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "execution_end", MySqlDbType.DateTime, false, false, false, false, null);

            OnMessageAnnounced("Spalte MISSION_STOP.ID_CUSTOMER wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "id_customer", MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_stop", "id_customer", "customer", "id", "FK_mission_stop_customer", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Spalte MISSION_STOP.ID_FRACTION wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "id_fraction", MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_stop", "id_fraction", "fraction", "id", "FK_mission_stop_fraction", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Spalte MISSION_LIST.ID_FRACTION wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "id_fraction", MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_list", "id_fraction", "fraction", "id", "FK_mission_list_fraction", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Spalte MISSION_STOP.ID_EXECUTION_VEHICLE wird hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "id_execution_vehicle", MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_stop", "id_execution_vehicle", "vehicle", "id", "FK_mission_stop_exec_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Spalte MISSION_STOP.GUID wird hinzugefügt");
            // guid starts without values; the loop below fills every existing row before AddUnique
            // is called.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "guid", MySqlDbType.Binary, false, false, true, false, null);

            // All ids are read into memory first, because MySQL Connector/NET allows no other
            // command on a connection while a data reader on it is still open.
            List<int> ids = new List<int>();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM mission_stop";
                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        ids.Add((int)reader["id"]);
            }
            // The loop issues one UPDATE per stop, so 500 stops mean 500 separate statements.
            foreach (int id in ids)
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE mission_stop SET guid = ?guid WHERE id = ?id;";
                    // Guid.NewGuid yields a fresh 16-byte value on each pass, so every row gets
                    // its own guid.
                    cmd.Parameters.Add(MySqlQueryHelper.CreateParam("guid", MySqlDbType.Binary, Guid.NewGuid().ToByteArray()));
                    cmd.Parameters.Add(MySqlQueryHelper.CreateParam("id", MySqlDbType.Int32, id));
                    cmd.ExecuteNonQuery();
                }

            }
            // If any UPDATE in the loop throws, execution never reaches this line and no unique
            // index is created.
            MySqlSchema.AddUnique((MySqlConnection)connection, "mission_stop", "guid", "UNIQUE_mission_stop");

            using (IDbCommand command = connection.CreateCommand())
            {
                // The statement has no WHERE clause and removes every row, so the column added
                // next is created on an empty table.
                command.CommandText = "DELETE FROM device_notification_requests;";
                command.ExecuteNonQuery();
            }
            OnMessageAnnounced("Spalte DEVICE_NOTIFICATION_REQUEST.REQUEST_MISSION_LISTS wird hinzugefügt");
            // b'0' is a MySQL bit literal, unlike the plain or quoted strings the other columns
            // pass.
            MySqlSchema.AddColumn(connection, connection.Database, "device_notification_requests", "request_mission_lists", MySqlDbType.Bit, false, false, true, false, "b'0'");
        }
    }
}
