/*
 * Renames and adds columns in the comment, mission_list, mission_stop and tracking tables as
 * schema step 90. Before each MySqlSchema call, OnMessageAnnounced sends a German progress
 * message, so a failing call comes right after the text that names it. All calls run in the order
 * written on the one open connection. No data is read or rewritten. The tracking weights end up as
 * two numbered triples, each made of one renamed column plus two new ones.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate90 : DatabaseUpdate
    {
        /// <summary>
        /// The number 90 passed to the base constructor is the schema version this step carries,
        /// matching the class name.
        /// </summary>
        public DatabaseUpdate90() : base(90)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte COMMENT.NAME wird in COMMENT.GROUPNAME umbenannt");
            // The column keeps the Text type under its new name; this call passes an empty string
            // as its trailing argument, while the Double renames below pass "0".
            MySqlSchema.Rename(connection, "comment", "name", "groupname", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, "");

            OnMessageAnnounced("Füge Spalte ROUTING_STRATEGY zur Tabelle MISSION_LIST hinzu");
            // Every column added in this step is given "0" as its trailing string argument,
            // whether it is Int32 or Double.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_list", "routing_strategy", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalten LATITUDE und LONGITUDE zur Tabelle MISSION_STOP hinzu");
            // Latitude and longitude are separate Double columns, added by two calls one after the
            // other.
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte SERVICETIME zur Tabelle MISSION_STOP hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "mission_stop", "servicetime", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Spalte TRACKING.FIRST_FRACTION_WEIGHT wird in FIRST_FRACTION_WEIGHT_1 umbenannt");
            // The existing column is renamed rather than recreated, so it becomes the first of
            // three numbered weight columns; _2 and _3 are added by the next two calls.
            MySqlSchema.Rename(connection, "tracking", "first_fraction_weight", "first_fraction_weight_1", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");

            OnMessageAnnounced("Füge Spalte FIRST_FRACTION_WEIGHT_2 zu Tabelle TRACKING hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "first_fraction_weight_2", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte FIRST_FRACTION_WEIGHT_3 zu Tabelle TRACKING hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "first_fraction_weight_3", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Spalte TRACKING.SECOND_FRACTION_WEIGHT wird in SECOND_FRACTION_WEIGHT_1 umbenannt");
            // This follows the same pattern as the first fraction: the existing column is renamed
            // to _1, and then _2 and _3 are added.
            MySqlSchema.Rename(connection, "tracking", "second_fraction_weight", "second_fraction_weight_1", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");

            OnMessageAnnounced("Füge Spalte SECOND_FRACTION_WEIGHT_2 zu Tabelle TRACKING hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "second_fraction_weight_2", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte SECOND_FRACTION_WEIGHT_3 zu Tabelle TRACKING hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "second_fraction_weight_3", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
