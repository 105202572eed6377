/*
 * Schema update 226 creates a facility table linked to dump_location and replaces stored GLN text
 * columns with integer references. It adds a state column to dump_location and drops its gln
 * column. It renames reference columns in weighing_event and waste_flow_data, then drops ten GLN
 * columns from weighing_event. Finally it adds three id columns to weighing_event, each with a
 * foreign key. facility is created first so that the later weighing_event foreign key can refer to
 * it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    public class DatabaseUpdate226 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate226() : base(226)
        { }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle FACILITY");

            // create database node 
            List<ColumnSchema> colsFacility = new List<ColumnSchema>();
            colsFacility.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            colsFacility.Add(new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsFacility.Add(new ColumnSchema("anl_gln", MySql.Data.MySqlClient.MySqlDbType.Text, true, false));
            colsFacility.Add(new ColumnSchema("dump_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            
            // The foreign key below needs this table to exist, and dump_location must already
            // exist as its target.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "facility", colsFacility, "id");
            OnMessageAnnounced("Füge Foreign Keys zur Tabelle FACILITY hinzu ");
            // With NO_ACTION for both actions, the database refuses changes to a dump_location row
            // that a facility still references.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "facility", "dump_location_id", "dump_location", "id", "FK_facility_dump_location_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);


            OnMessageAnnounced("Füge Spalte zur Tabelle DUMP_LOCATION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "state", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL", null);

            OnMessageAnnounced("Entferne DUMP_LOCATION.GLN");
            // Dropping gln discards its values, and this method copies nothing from it into
            // facility.anl_gln.
            MySqlSchema.DropColumn(connection, "dump_location", "gln");
            

            OnMessageAnnounced("Benenne id_waste_contractor um");
            // Rename receives the column type, flags and default along with the new name, so the
            // column ends up as Int32 with a NULL default.
            MySqlSchema.Rename(connection, "weighing_event", "id_waste_contractor", "waste_contractor_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL");

          
            OnMessageAnnounced("Bennene HandOver und TakeOver Installation um");
            // Both waste_flow_data columns are renamed with the same Int32 type and NULL default.
            MySqlSchema.Rename(connection, "waste_flow_data", "hand_over_installation_id", "hand_over_facility_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL");
            MySqlSchema.Rename(connection, "waste_flow_data", "take_over_installation_id", "take_over_facility_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL");


            OnMessageAnnounced("Entferne GLN Spalten die nicht mehr benötigt werden");
            // These ten columns and their contents are removed, and the integer reference columns
            // added below are what weighing_event keeps instead.
            MySqlSchema.DropColumn(connection, "weighing_event", "hand_over_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "hand_over_std_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "hand_over_anl_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "take_over_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "take_over_std_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "take_over_anl_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "transporter_gln");            
            MySqlSchema.DropColumn(connection, "weighing_event", "data_creator_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "data_creator_std_gln");
            MySqlSchema.DropColumn(connection, "weighing_event", "data_creator_anl_gln");

            OnMessageAnnounced("Füge neue ID-Spalten für Wiegedaten hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "dump_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // Each new column is added before its foreign key, since the constraint needs the
            // column to exist.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "dump_location_id", "dump_location", "id", "FK_weighing_event_dump_location_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "facility_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // This constraint works only because facility was created earlier in this same method.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "facility_id", "facility", "id", "FK_weighing_event_facility_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);

            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "transporter_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // transporter_id refers to a row in waste_contractor rather than to a separate
            // transporter table.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "transporter_id", "waste_contractor", "id", "FK_weighing_event_transporter_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);

        }
    }
}
