/*
 * Runs schema step 107. It remaps one collection_side value in collectionpoint. It adds a released
 * column to pointroute and sets it from edit_state. It also adds grouping, descriptive and id
 * columns to tour, region, collectionpoint and cluster. Data changes run as plain SQL on the open
 * connection, while structural changes go through MySqlSchema.AddColumn, and each step is
 * announced first through OnMessageAnnounced. The released update depends on its column, so it
 * must follow the AddColumn that creates it.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate107 : DatabaseUpdate
    {
        public DatabaseUpdate107() : base(107)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Sammelstellenseite 'UNBEKANNT' wird entfernt");
            // Rows with collection_side '0' are set to '2', so after this statement no
            // collectionpoint row holds '0'; the preceding message describes '0' as the removed
            // unknown side.
            MySqlQueryHelper.Execute("UPDATE collectionpoint SET collection_side = '2' where collection_side = '0';", connection);

            OnMessageAnnounced("Füge die Spalte RELEASED zur Tabelle POINTROUTE hinzu");
            // Unlike every other addition in this step, the third boolean here is true; the
            // trailing argument is "0", and the update below then sets released to '1' for some
            // rows.
            MySqlSchema.AddColumn(connection, connection.Database, "pointroute", "released", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Aktualisiere RELEASED Status für alle Routen zum Nachfahren");

            // This must run after the AddColumn above, because the column does not exist before
            // it; rows whose edit_state is not '1' keep what the new column gave them.
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE pointroute SET released = '1' WHERE edit_state = '1'";
                command.ExecuteNonQuery();
            }

            OnMessageAnnounced("Füge die Spalte VEHICLE_GROUPNAME_DEFAULT zur Tabelle TOUR hinzu");
            // The VarChar columns added in this step pass an empty string as the trailing
            // argument, and the Int32 and Double ones pass "0", except for the id columns further
            // down.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "vehicle_groupname_default", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge die Spalte GROUPNAME zur Tabelle REGION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "region", "groupname", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte BUILDING zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "building", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte INHABITANTS2 zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "inhabitants2", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte TOPS zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "tops", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte CHARGE_ID zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "charge_id", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte TARIFF zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "tariff", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte SERVICE zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "service", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte ID_TOUR zur Tabelle COLLECTIONPOINT hinzu");
            // This call and the cluster.id_tour, tour.id_begin, tour.id_end and tour.id_dump
            // additions are the five Int32 columns that pass null instead of "0".
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);

            OnMessageAnnounced("Füge Spalte CHIPNUMBER zur Tabelle COLLECTIONPOINT hinzu");
            // DatabaseUpdate108 drops this column again and adds a chipnumber column to
            // collectionvat instead.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "chipnumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte ID_TOUR zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);

            OnMessageAnnounced("Füge Spalte ID_BEGIN zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "id_begin", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);

            OnMessageAnnounced("Füge Spalte ID_END zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "id_end", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);

            OnMessageAnnounced("Füge Spalte ID_DUMP zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "id_dump", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);
        }
    }
}
