/*
 * Schema update 261 creates the vehicle_history_tour table, which links a vehicle to a tour with
 * begin and end times. It also adds synchronisation_state and processed_date to
 * bin_change_management. The table is created before its two foreign keys are added, because each
 * key is declared on a column of that table.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    public class DatabaseUpdate261 : DatabaseUpdate
    {
        public DatabaseUpdate261() : base(261)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Erstelle neue Tabelle VEHICLE_HISTORY_TOUR");
            List<ColumnSchema> columns = new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true,true, false, null),
                new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, false, null),
                new ColumnSchema("tour_id",MySqlDbType.Int32,true, false, false, null),
                new ColumnSchema("begin",MySqlDbType.DateTime,true, false, false, null),
                new ColumnSchema("end",MySqlDbType.DateTime,true, false, false, null)
            };

            // The cast to MySqlConnection throws InvalidCastException if Execute is handed a
            // connection from another provider. The column named id is passed as the primary key.
            MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle_history_tour", columns, "id", Engine.InnoDB);
            // Both actions are NoAction, so MySQL rejects deleting or changing the id of a vehicle
            // or tour row that this table still references.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_history_tour", "vehicle_id", "vehicle", "id", "FK_vehicle_history_tour_vehicle", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_history_tour", "tour_id", "tour", "id", "FK_vehicle_history_tour_tour", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            this.OnMessageAnnounced("Füge Spalten zur Tabelle BIN_CHANGE_MANAGEMENT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "synchronisation_state", MySqlDbType.Int32, false, false, true, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "processed_date", MySqlDbType.DateTime, false, false, false, false, "NULL", null);
            
        }
    }
}
