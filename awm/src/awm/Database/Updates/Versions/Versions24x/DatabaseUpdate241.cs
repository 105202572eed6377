/*
 * Creates the waste_flow_partition table, links four of its columns to existing tables by foreign
 * keys, and adds a sensor_id column to bin_fill_level_history. The table is built first from a
 * list of ColumnSchema entries. The keys are added afterwards by separate calls, because a foreign
 * key can only be declared on columns that already exist. The connection is cast to
 * MySqlConnection for the table and key calls, so a different IDbConnection would throw
 * InvalidCastException at the CreateTable call.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate241 : DatabaseUpdate
    {
        public DatabaseUpdate241() : base(241)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle waste_flow_partition für EDM Partitionen");
            // Only percentage (0) and valid_from ("CURRENT_TIMESTAMP") receive a value after their
            // two flags; the other six columns receive none.
            var columns = new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true),
                new ColumnSchema("percentage", MySqlDbType.Double, true, false, 0),
                new ColumnSchema("fraction_id", MySqlDbType.Int32, true, false),
                new ColumnSchema("valid_from", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("valid_until", MySqlDbType.DateTime, false, false),
                new ColumnSchema("source_community_id", MySqlDbType.Int32, true, false),
                new ColumnSchema("destination_community_id", MySqlDbType.Int32, true, false),
                new ColumnSchema("destination_location_id", MySqlDbType.Int32, false, false)
            };
            // InnoDB is needed because MySQL enforces foreign keys only on InnoDB tables, and the
            // next four calls add keys to this table.
            MySqlSchema.CreateTable((MySqlConnection)connection, "waste_flow_partition", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Füge Foreign Keys zur Tabelle waste_flow_partition hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "fraction_id", "fraction", "id", "FK_waste_flow_partition_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "source_community_id", "community", "id", "FK_waste_flow_partition_source_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "destination_community_id", "community", "id", "FK_waste_flow_partition_destination_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            // Unlike the other three keys, this one passes SetNull as its second action, and MySQL
            // can set a referencing column to NULL only if that column accepts NULL.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "destination_location_id", "dump_location", "id", "FK_waste_flow_partition_destination_location_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge neue Spalte SENSOR_ID zur Tabelle BIN_FILL_LEVEL_HISTORY");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_fill_level_history", "sensor_id", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
        }
    }
}
