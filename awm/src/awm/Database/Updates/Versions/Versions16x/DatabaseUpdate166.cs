/*
 * Schema update that replaces container kinds with a container_compatibility_class table and
 * reorganises the container slot tables. Execute creates the class table and seeds it with a row
 * of id 1. It then points every container_type at that row and empties container_slot before
 * turning its kind column into a foreign key. After dropping vehicle_container_slot_group, it
 * renames container_slot to container_slot_loading_config and container_slot_group to
 * container_slot, in that order. Finally it inserts two system settings, swallowing any failure,
 * and changes vehicle and device columns.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

using MySql.Data.MySqlClient;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    public class DatabaseUpdate166 : DatabaseUpdate
    {
        public DatabaseUpdate166() : base(166) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Passe Tabelle VEHICLE an");

            MySqlSchema.DropColumn(connection, "vehicle", "supported_container_kinds");
            // This overload renames a column rather than a table, redefining type as lifter_type
            // with Int32 and default "0".
            MySqlSchema.Rename(connection, "vehicle", "type", "lifter_type", MySqlDbType.Int32, true, false, "0");

            OnMessageAnnounced("Erstelle Tabelle CONTAINER__COMPATIBILITY__CLASS");
            var containerCompatibilityClassColumns = new List<ColumnSchema>();
            containerCompatibilityClassColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            containerCompatibilityClassColumns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            containerCompatibilityClassColumns.Add(new ColumnSchema("container_kind", MySqlDbType.Int16, true, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "container_compatibility_class", containerCompatibilityClassColumns, "id", Engine.InnoDb);
            using (var command = connection.CreateCommand())
            {
                // The interpolated name is a constant, so the SQL is fixed. The explicit id 1 is
                // the value the container_type update below relies on.
                command.CommandText = $"INSERT INTO { "container_compatibility_class" } VALUES(1, 'Standard', 0);";
                command.ExecuteNonQuery();
            }

            OnMessageAnnounced("Passe Tabelle CONTAINER__TYPE an");
            MySqlSchema.DropColumn(connection, "container_type", "kind");
            // The new column is added without a default. It gets its value from the UPDATE below,
            // after its foreign key exists.
            MySqlSchema.AddColumn(connection, connection.Database, "container_type", "container_compatibility_class_id", MySqlDbType.Int32, false, false, false, false, null, null);
            // Restrict as the second action differs from the Cascade used by most foreign keys in
            // these updates.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "container_type", "container_compatibility_class_id", "container_compatibility_class", "id", "FK_container_type_container_compatibility_class_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);

            using (var command = connection.CreateCommand())
            {
                // With no WHERE clause, every container_type row gets class 1, the only row in the
                // new table. This satisfies the foreign key before the column is redefined by
                // Modify.
                command.CommandText = $"UPDATE { "container_type" } SET { "container_compatibility_class_id" } = 1;";
                command.ExecuteNonQuery();
            }

            MySqlSchema.Modify(connection, "container_type", "container_compatibility_class_id", MySqlDbType.Int32, true, null);

            using (var command = connection.CreateCommand())
            {
                // TRUNCATE removes every container_slot row. No old kind values are left to break
                // the foreign key added after the column rename below.
                command.CommandText = $"TRUNCATE { "container_slot" };";
                command.ExecuteNonQuery();
            }

            OnMessageAnnounced("Passe Tabelle CONTAINER__SLOT an");

            // The kind column is renamed and retyped as container_compatibility_class_id, then
            // tied to the new class table with Restrict.
            MySqlSchema.Rename(connection, "container_slot", "container_type_kind", "container_compatibility_class_id", MySqlDbType.Int32, true, false, null);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "container_slot", "container_compatibility_class_id", "container_compatibility_class", "id", "FK_container_slot_container_compatibility_class_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Lösche Tabelle VEHICLE__CONTAINER__SLOT__GROUP");
            MySqlSchema.DropTable((MySqlConnection)connection, "vehicle_container_slot_group");

            OnMessageAnnounced("Tabelle CONTAINER__SLOT in CONTAINER__SLOT__LOADING__CONFIG umbennen");
            // container_slot must be renamed away first. Otherwise the next step could not reuse
            // that name for container_slot_group.
            MySqlSchema.Rename(connection, "container_slot", "container_slot_loading_config");

            OnMessageAnnounced("Tabelle CONTAINER__SLOT__GROUP in CONTAINER__SLOT umbennen");
            MySqlSchema.Rename(connection, "container_slot_group", "container_slot");
          
            // Each insert has its own try block, so a failure in the first does not skip the
            // second. Any exception is discarded and the update carries on.
            try
            {
                using (var command = connection.CreateCommand())
                {
                    // The values are written as string literals into the value column.
                    command.CommandText = $"INSERT INTO system(attribute, value) VALUES('order_management_default_tw_begin', '25200');";
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                // Ignored
            }
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"INSERT INTO system(attribute, value) VALUES('order_management_default_tw_end', '61200');";
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                // Ignored
            }

            OnMessageAnnounced("Spalte CONTAINER__SLOT__GROUP__ID in Tabelle CONTAINER__SLOT__LOADING__CONFIG umbennen");
            // This step addresses the table by its new name, so it must follow the renames above.
            MySqlSchema.Rename(connection, "container_slot_loading_config", "container_slot_group_id", "container_slot_id", MySqlDbType.Int32, true, false, null);


            OnMessageAnnounced("Datentyp für Spalte IMEI in Tabelle DEVICE anpassen");
            // imei is redefined as VarChar, passing true and a null default to Modify.
            MySqlSchema.Modify(connection, "device", "imei", MySqlDbType.VarChar, true, null);
        }
    }
}
