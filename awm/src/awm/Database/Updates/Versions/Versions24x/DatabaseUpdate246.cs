/*
 * Reworks the waste-flow schema in one pass. It adds columns to waste_flow_partition and alters
 * three of its existing columns, replaces one of its foreign keys and adds another, and creates
 * the facility_fraction link table. It also adds columns to community, waste_contractor, fraction
 * and bulky_waste_order_item. The steps are ordered so that every column exists before a key
 * refers to it. Because MySQL commits each schema change implicitly, a failure midway leaves the
 * earlier changes in place.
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
    public class DatabaseUpdate246 : DatabaseUpdate
    {
        public DatabaseUpdate246() : base(246)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            //TABELLE WASTE_FLOW_PARTITION
            OnMessageAnnounced("Füge Spalten zur Tabelle waste_flow_partition hinzu");
            // destination_facility_id is created here so the key to facility further down has a
            // column to attach to.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_flow_partition", "destination_facility_id", MySqlDbType.Int32);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_flow_partition", "comment", MySqlDbType.Text);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_flow_partition", "not_partition", MySqlDbType.Int16, false, false, true, false, "0");

            OnMessageAnnounced("Spalten in Tabelle waste_flow_partition werden nullable");
            // Each column keeps the type it was created with in DatabaseUpdate241 (Int32, Int32,
            // Double). Only the type is passed, and the announced aim is that these columns become
            // nullable.
            MySqlSchema.Modify(connection, "waste_flow_partition", "source_community_id", MySqlDbType.Int32);
            MySqlSchema.Modify(connection, "waste_flow_partition", "fraction_id", MySqlDbType.Int32);
            MySqlSchema.Modify(connection, "waste_flow_partition", "percentage", MySqlDbType.Double);

            OnMessageAnnounced("Anpassung der Foreign Keys in Tabelle waste_flow_partition");
            // The old key is dropped first because its replacement reuses the name
            // FK_waste_flow_partition_destination_location_id, and MySQL rejects a duplicate
            // constraint name. The new key passes NoAction where the old one passed SetNull.
            MySqlSchema.DropForeignKey(connection, "waste_flow_partition", "FK_waste_flow_partition_destination_location_id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "destination_location_id", "dump_location", "id", "FK_waste_flow_partition_destination_location_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "destination_facility_id", "facility", "id", "FK_waste_flow_partition_destination_facility_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            //TABELLE FACILITY_FRACTION
            OnMessageAnnounced("Erstelle Tabelle facility_fraction Zuordnungen von Fraktionen zu Anlagen");
            // facility_fraction maps fractions to facilities through two integer columns, each
            // tied by a key to its table right after creation.
            var columns = new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true),
                new ColumnSchema("facility_id", MySqlDbType.Int32, true, false),
                new ColumnSchema("fraction_id", MySqlDbType.Int32, true, false)
            };
            MySqlSchema.CreateTable((MySqlConnection)connection, "facility_fraction", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Füge Foreign Keys zur Tabelle facility_fraction hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "facility_fraction", "facility_id", "facility", "id", "FK_facility_fraction_facility_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "facility_fraction", "fraction_id", "fraction", "id", "FK_facility_fraction_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            //TABELLE COMMUNITY
            OnMessageAnnounced("Füge Spalte zur Tabelle community hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "community", "groupname", MySqlDbType.VarChar);

            //TABELLE WASTE CONTRACTOR
            OnMessageAnnounced("Füge Spalten zur Tabelle waste_contractor hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "reporting_interval", MySqlDbType.Int16);
            // CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP is MySQL column syntax. Used as a
            // default, it stamps the time on insert and refreshes it whenever the row is updated.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "last_change", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP");

            // TABELLE FRACTION
            OnMessageAnnounced("Füge Spalten zur Tabelle fraction hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "ignore_wasteflow", MySqlDbType.Int16, false, false, true, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "groupname", MySqlDbType.VarChar);

            // TABELLE BULKY WASTE ORDER ITEM
            OnMessageAnnounced("Füge Spalte zur Tabelle bulky_waste_order_item hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "duration", MySqlDbType.Int16);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "time_window_start", MySqlDbType.Int16);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "time_window_end", MySqlDbType.Int16);
        }
    }
}
