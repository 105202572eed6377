/*
 * Adds an is_exported integer flag with default 0 to tracking and to weighing_event. It gives
 * bin_type a volume column and an external_id column, and removes the id_route column from
 * tracking. Each step is preceded by a progress message.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate182 : DatabaseUpdate
    {
        public DatabaseUpdate182()
            : base(182)
        {
        }

        /// <summary>
        /// Die Ausführung des Datenbankupdates.
        /// </summary>
        /// <param name="connection"></param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte IS_EXPORTED zur Tabelle TRACKING hinzu");
            // With default "0", rows that existed before this update start with is_exported at 0.
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "is_exported", MySqlDbType.Int32, false, false, false, false, "0");
            OnMessageAnnounced("Füge Spalte IS_EXPORTED zur Tabelle WEIGHING_EVENT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "is_exported", MySqlDbType.Int32, false, false, false, false, "0");
            OnMessageAnnounced("Füge Spalte VOLUME zur Tabelle BIN_TYPE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "volume", MySqlDbType.Int32, false, false, false, false, "0");
            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle BIN_TYPE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "external_id", MySqlDbType.Text, false, false, false, false, "NULL");
            OnMessageAnnounced("Entferne Spalte ID_ROUTE aus Tabelle tracking");
            // The foreign key FK_TRACKING_ID_ROUTE is dropped first, because MySQL rejects
            // dropping a column that a foreign key constraint still uses.
            MySqlSchema.DropForeignKey(connection, "tracking", "FK_TRACKING_ID_ROUTE");
            MySqlSchema.DropColumn(connection, "tracking", "id_route");
        }
    }
}
