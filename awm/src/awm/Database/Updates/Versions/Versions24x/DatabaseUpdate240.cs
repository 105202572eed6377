/*
 * Extends three existing tables with one column each: a varchar reference on vehicle, an integer
 * flag on collectionpoint and a varchar on collectionvat. A progress message is raised before each
 * AddColumn call, and each call targets the database named by the open connection.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate240 : DatabaseUpdate
    {
        public DatabaseUpdate240() : base(240)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge neue Spalte VEHICLE_REF zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "vehicle_ref", MySqlDbType.VarChar, false, false, false, false);

            OnMessageAnnounced("Füge neue Spalte IS_LOCKABLE zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "is_lockable", MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Füge neue Spalte INVOICE_TYPE zur Tabelle COLLECTIONVAT hinzu");
            // The "AFTER sensor_id" text is MySQL column-position syntax, so the new column lands
            // directly after sensor_id, and sensor_id must already exist in collectionvat when
            // this runs.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "invoice_type", MySqlDbType.VarChar, false, false, false, false, null, "AFTER sensor_id");
        }
    }
}
