/*
 * Renames three columns of bin_change_management and adds seven more, with foreign keys on three
 * of them. It also adds last_change_useraccount to route and redefines cluster.comment as TEXT
 * with raw SQL. Each key is added straight after the column it covers, and all three pass SetNull
 * as their second action.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate259 : DatabaseUpdate
    {
        public DatabaseUpdate259() : base(259)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Nenne drei Spalten in der bin_change_management Tabelle um.");
            // Rename takes the column type besides the old and new names, so the type given is
            // what the column holds afterwards: waste_contractor_id is Int32, the other two
            // VarChar.
            MySqlSchema.Rename(connection, "bin_change_management", "external_id_collectionpoint", "remote_collectionpoint_external_id", MySqlDbType.VarChar, false, false, "NULL");
            MySqlSchema.Rename(connection, "bin_change_management", "id_waste_contractor", "waste_contractor_id", MySqlDbType.Int32, false, false, "NULL");
            MySqlSchema.Rename(connection, "bin_change_management", "external_id_bin", "remote_bin_external_id", MySqlDbType.VarChar, false, false, "NULL");

            OnMessageAnnounced("Füge sieben neue Spalten in der bin_change_management Tabelle ein.");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "local_bin_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // This key refers to local_bin_id, so it can only follow the AddColumn call just
            // above. The collectionpoint and vehicle keys below keep the same order.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "local_bin_id", "bin", "id", "FK_bin_change_management_local_bin_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "local_collectionpoint_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "local_collectionpoint_id", "collectionpoint", "id", "FK_bin_change_management_local_collectionpoint_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "feedback", MySqlDbType.Text, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "planned_date", MySqlDbType.DateTime, false, false, false, false, "NULL", null);

            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "planned_vehicle_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "planned_vehicle_id", "vehicle", "id", "FK_bin_change_management_planned_vehicle_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "released", MySqlDbType.Int32, false, false, true, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "sequence", MySqlDbType.Int32, false, false, false, false, null, null);

            OnMessageAnnounced("Füge eine neue Spalte in der Route Tabelle ein: last_change_useraccount.");
            MySqlSchema.AddColumn(connection, connection.Database, "route", "last_change_useraccount", MySqlDbType.DateTime, false, false, false, false, "NULL", null);

            OnMessageAnnounced("Ändere die Spalte Coumn in der Cluster Tabelle.");
            using (IDbCommand com = connection.CreateCommand())
            {
                // CHANGE COLUMN takes an old and a new name, so comment appears twice and keeps
                // its name while being redefined as TEXT DEFAULT NULL. connection.Database
                // qualifies the table with the connection's current database.
                com.CommandText = "ALTER TABLE " + connection.Database + ".cluster CHANGE COLUMN comment comment TEXT DEFAULT NULL;";
                com.ExecuteNonQuery();
            }
        }
    }
}
