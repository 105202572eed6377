/*
 * Schema update 101 extends the container and location tables and adds a history table for
 * container moves. Execute runs three AddColumn calls, each preceded by a German status text
 * passed to OnMessageAnnounced. It then builds the vat_movement column list and creates the table
 * on InnoDB with id as the primary key. Last, it links the table by foreign keys to collectionvat
 * and collectionpoint. The table must exist before AddForeignKey runs on it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate101 : DatabaseUpdate
    {
        public DatabaseUpdate101() : base(101)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte DESCRIPTION zur Tabelle COLLECTIONVAT hinzu");
            // The three new columns pass the same four false flags and differ only in table, name,
            // type and trailing string; the two Int32 flag columns both pass "0".
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "description", MySqlDbType.Text, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte IS_DEFECT zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "is_defect", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte IS_DEPOT zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "is_depot", MySqlDbType.Int32, false, false, false, false, "0");



            // Neue Tabelle VAT_MOVEMENT
            List<ColumnSchema> columns = new List<ColumnSchema>();
            // Only id passes true as its second flag, and id is the column that CreateTable below
            // names as the primary key.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            columns.Add(new ColumnSchema("id_movement", MySqlDbType.Int32, true, false, false, null));  // ID der Umsetzung aus der Tabelle MOVEMENT
            columns.Add(new ColumnSchema("id_collectionvat", MySqlDbType.Int32, true, false, false, null));  // ID der Tonne (COLLECTIONVAT)
            columns.Add(new ColumnSchema("movement_date", MySqlDbType.DateTime, true, false, false, null));  // Datum der Umsetzung
            columns.Add(new ColumnSchema("reason", MySqlDbType.Text, true, false, false, null));  // Umsetzgrund
            // The two collectionpoint references differ from the four columns above by passing
            // false as their first flag.
            columns.Add(new ColumnSchema("id_old_collectionpoint", MySqlDbType.Int32, false, false, false, null)); // Nummer des Standortes von dem die Tonne umgesetzt wurde
            columns.Add(new ColumnSchema("id_new_collectionpoint", MySqlDbType.Int32, false, false, false, null)); // Nummer des Standortes zu dem die Tonne umgesetzt wurde

            //Erstellt die neue Tabelle
            MySqlSchema.CreateTable((MySqlConnection)connection, "vat_movement", columns, "id", Engine.InnoDB);

            // Fügt die Fremdschlüssel ein
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vat_movement", "id_collectionvat", "collectionvat", "id", "FK_vat_movement_vat", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            // Both keys point at collectionpoint.id, so each needs its own constraint name, and
            // MySQL requires those names to be unique within the database.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vat_movement", "id_old_collectionpoint", "collectionpoint", "id", "FK_vat_movement_old_cp", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vat_movement", "id_new_collectionpoint", "collectionpoint", "id", "FK_vat_movement_new_cp", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
        }
    }
}
