/*
 * Moves the stored coordinates of eight tables from one packed integer column, position, into two
 * double columns, latitude and longitude. It then drops the tables mission_stop and mission_list
 * and adds a cities text column to branch. Every table goes through the same three steps in a
 * fixed order. First both double columns are added with default 0. Then one UPDATE fills them from
 * position. Only after that is position dropped, because once it is gone the values can no longer
 * be rebuilt. A progress text is announced through OnMessageAnnounced before each block.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate180 : DatabaseUpdate
    {
        /// <summary>
        /// Passes 180 to the base DatabaseUpdate constructor as this update's number, matching the
        /// class name.
        /// </summary>
        public DatabaseUpdate180()
            : base(180)
        {
        }

        /// <summary>
        /// Die Ausführung des Datenbankupdates.
        /// </summary>
        /// <param name="connection"></param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue CITIES in Tabelle BRANCH");
            MySqlSchema.AddColumn(connection, connection.Database, "branch", "cities", MySqlDbType.Text, false, false, false, false, null);
            OnMessageAnnounced("Erstelle neue Spalten für LAT/LON in COLLECTIONVATDEPOT");
            // Both new columns get the default "0", so every existing row has a value at once. The
            // UPDATE below then overwrites it for every row with a non-null id.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvatdepot", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvatdepot", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            // The command is created on the same connection and disposed by the using block once
            // the statement has run. The affected row count returned by ExecuteNonQuery is not
            // used.
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Reads position as two 32-bit halves. position >> 32 takes the upper half for
                // latitude, and position & 4294967295 takes the lower half for longitude. In MySQL
                // >> binds tighter than &, so the shift happens before the mask. The second mask,
                // 4294967280, zeroes the lowest four bits of each half, so raw values that differ
                // only there give the same coordinate. Each half is then divided by 11930464.0 and
                // 180.0 is subtracted. Example: a half of 0 gives -180.0. A half of 2147483648
                // gives about 180.0000107 after division, so about 0.0000107.
                cmd.CommandText = "UPDATE collectionvatdepot SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            // Dropped only after the UPDATE has run. Reversing the order would lose the packed
            // values before they are converted.
            MySqlSchema.DropColumn(connection, "collectionvatdepot", "position");
            OnMessageAnnounced("Erstelle neue Spalten für DUMP__LOCATION");
            // The same add, convert and drop sequence, with an identical UPDATE statement, repeats
            // for dump_location, intersection, node, note, pointroutepoint, vehicle_location and
            // waypoint. A change to the conversion formula must be made in all eight statements.
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE dump_location SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "dump_location", "position");
            OnMessageAnnounced("Erstelle neue Spalten für INTERSECTION");
            MySqlSchema.AddColumn(connection, connection.Database, "intersection", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "intersection", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE intersection SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "intersection", "position");
            OnMessageAnnounced("Erstelle neue Spalten für NODE");
            MySqlSchema.AddColumn(connection, connection.Database, "node", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "node", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE node SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "node", "position");
            OnMessageAnnounced("Erstelle neue Spalten für NOTE");
            MySqlSchema.AddColumn(connection, connection.Database, "note", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "note", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE note SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "note", "position");
            OnMessageAnnounced("Erstelle neue Spalten für POINTROUTEPOINT");
            MySqlSchema.AddColumn(connection, connection.Database, "pointroutepoint", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "pointroutepoint", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE pointroutepoint SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "pointroutepoint", "position");
            OnMessageAnnounced("Erstelle neue Spalten für VEHICLE_LOCATION");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_location", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_location", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE vehicle_location SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "vehicle_location", "position");
            OnMessageAnnounced("Erstelle neue Spalten für WAYPOINT");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE waypoint SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                cmd.ExecuteNonQuery();
            }
            MySqlSchema.DropColumn(connection, "waypoint", "position");
            OnMessageAnnounced("Lösche Tabelle MISSION__STOP");
            // DropTable takes a MySqlConnection, so the connection is cast with as. The cast
            // yields null if the passed connection is a different IDbConnection implementation.
            MySqlSchema.DropTable(connection as MySqlConnection, "mission_stop");
            OnMessageAnnounced("Lösche Tabelle MISSION__LIST");
            MySqlSchema.DropTable(connection as MySqlConnection, "mission_list");
            OnMessageAnnounced("Erstelle neue CITIES in Tabelle BRANCH");
            MySqlSchema.AddColumn(connection, connection.Database, "branch", "cities", MySqlDbType.Text, false, false, false, false, null);
        }
    }
}
