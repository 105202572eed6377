/*
 * Applies update level 193 in one pass over the passed connection. It redefines last_change on the
 * two bulky-waste tables with a CURRENT_TIMESTAMP default, drops employee.is_active and the
 * UniqueName key on collectionvat, and adds is_deleted flags to tour and dump_location. It also
 * adds sensor and battery columns to collectionvat and redefines fill_level with a NULL default
 * before a raw UPDATE turns stored zeros into NULL. Finally it drops
 * bin_fill_level_history.external_id, creates sensor_battery_level_history and links
 * collection_event to collectionpoint through a new foreign key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    /// <summary>
    /// Repräsentiert das automatische Datenupdate für Version 1.9.3
    /// </summary>
    public class DatabaseUpdate193 : DatabaseUpdate
    {
        /// <summary>
        /// Erstellt ein neues Datenbank-Update für Version 1.9.3
        /// </summary>
        public DatabaseUpdate193()
            : base(193)
        {
        }

        /// <summary>
        /// Führt das Update aus
        /// </summary>
        /// <param name="connection">Der unter <see cref="DatabaseUpdate.UpdateDatabase"/> übergebene Verbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Sperrmülldaten ohne automatisches last_change");
            // Both tables receive the same positional arguments: true followed by
            // "CURRENT_TIMESTAMP" as the default.
            MySqlSchema.Modify(connection, "bulky_waste_tour", "last_change", MySqlDbType.DateTime, true, "CURRENT_TIMESTAMP");
            MySqlSchema.Modify(connection, "bulky_waste_order", "last_change", MySqlDbType.DateTime, true, "CURRENT_TIMESTAMP");

            OnMessageAnnounced("employee.is_active wird entfernt");
            MySqlSchema.DropColumn(connection, "employee", "is_active");

            OnMessageAnnounced("UniqueName-Constraint für Behältername entfernen");
            // The as cast yields null rather than throwing when the connection is not a
            // MySqlConnection, unlike the explicit casts used further down.
            MySqlSchema.DropUniqueKey(connection as MySqlConnection, "collectionvat", "UniqueName");

            OnMessageAnnounced("is_deleted zur Tabelle Tour hinzufügen");
            // Both is_deleted columns, on tour here and on dump_location below, are Int16 with
            // default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "is_deleted", MySqlDbType.Int16, false, false, true, false, "0");

            OnMessageAnnounced("is_deleted zur Tabelle dump__location hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "is_deleted", MySqlDbType.Int16, false, false, true, false, "0");

            // collectionvat
            OnMessageAnnounced("Erweiterungen für Füllstandsmessungen");
            // All four sensor columns are added with a NULL default, so no date or level is stored
            // until one is written.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "sensor_installation_date", MySqlDbType.DateTime, defaultValue: "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "sensor_battery_last_replacement", MySqlDbType.DateTime, defaultValue: "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "sensor_battery_level", MySqlDbType.Double, defaultValue: "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "sensor_battery_level_last_change", MySqlDbType.DateTime, defaultValue: "NULL");

            // fill_level is redefined with a NULL default before the UPDATE below, which writes
            // NULL into this column. Reversing these two steps would make that write depend on the
            // old column definition.
            MySqlSchema.Modify(connection, "collectionvat", "fill_level", MySqlDbType.Double, defaultValue: "NULL");

            using (IDbCommand command = connection.CreateCommand())
            {
                // Every collectionvat row whose fill_level is exactly 0 becomes NULL. For example,
                // a stored 0 now reads as no value, while 0.5 stays 0.5. The table and column
                // names are formatted into the SQL text, with {1} used twice.
                command.CommandText = string.Format("UPDATE {0} SET {1} = NULL WHERE {1} = 0", "collectionvat", "fill_level");
                command.ExecuteNonQuery();
            }

            // external_id and its data are removed from bin_fill_level_history.
            MySqlSchema.DropColumn(connection, "bin_fill_level_history", "external_id");

            OnMessageAnnounced("Neue Tabelle für Akkumessungen");
            // No foreign key is added on bin_id, so battery history rows are not tied to
            // collectionvat rows at the database level.
            var columns = new System.Collections.Generic.List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, null));
            columns.Add(new ColumnSchema("bin_id", MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("time", MySqlDbType.DateTime, true, false, null));
            columns.Add(new ColumnSchema("value", MySqlDbType.Double, true, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "sensor_battery_level_history", columns, "id", Engine.InnoDB);

            OnMessageAnnounced("collectionpoint_id für collection_event");
            // The new collectionpoint_id column defaults to NULL.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "collectionpoint_id", MySqlDbType.Int32, defaultValue: "NULL");
            // The Set_Null action writes NULL into collectionpoint_id, which the column's NULL
            // default on the previous line matches.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_event", "collectionpoint_id", "collectionpoint", "id", "FK_collectionevent_collectionpoint_id", ForeignKeyAction.Restrict, ForeignKeyAction.Set_Null);
        }
    }
}
