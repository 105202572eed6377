/*
 * Schema step 225 extends several tables and then creates the waste_flow_data table. Execute runs
 * in a fixed order: it adds contact, address and branch columns, links the new branch columns to
 * industry_branch and dump_location to community through foreign keys, builds waste_flow_data from
 * a column list, and finally attaches its eight foreign keys. Every column exists before the key
 * that uses it, and every referenced table exists before a key points to it. Each stage first
 * raises a progress message through OnMessageAnnounced. The table and foreign-key calls need the
 * connection to be a MySqlConnection.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    /// <summary>
    /// Migration numbered 225; all of its work happens in Execute.
    /// </summary>
    public class DatabaseUpdate225 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Passes 225 to the base DatabaseUpdate, just as DatabaseUpdate221 passes 221, so this
        /// number identifies the step.
        /// </summary>
        public DatabaseUpdate225() : base(225)
        { }

        /// <summary>
        /// No call here is wrapped in error handling. An exception from any schema call ends
        /// Execute, and the steps before it stay applied.
        /// </summary>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            // The e-mail column passes null as its default. It is the only AddColumn call in this
            // method that also gives a position string.
            OnMessageAnnounced("Füge Spalte OWNER_EMAIL zur Tabelle COLLECTIONPOINT hinzu ");
            // Placed after owner_phonenumber, which must already exist in collectionpoint or this
            // step fails.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "owner_email", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, "AFTER owner_phonenumber");


            // The six address columns pass null for both default and position, and all but country
            // are VarChar.
            OnMessageAnnounced("Füge Spalten zur Tabelle WASTE_CONTRACTOR hinzu ");
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "street", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "housenumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "zipcode", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "city", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "state", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            // country is Int32, not VarChar like the other address parts, so it stores a number
            // rather than text.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, null);
            // References industry_branch from step 220, which must have run first.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "industry_branch_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL", null);

            // This key can only be created after industry_branch_id exists above. AddForeignKey
            // takes the connection cast to MySqlConnection, and the cast throws
            // InvalidCastException if Execute was given any other IDbConnection type.
            OnMessageAnnounced("Füge Foreign Key zur Tabelle WASTE_CONTRACTOR hinzu ");
            // Deleting a branch sets the contractor's branch to NULL rather than blocking the
            // delete.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_contractor", "industry_branch_id", "industry_branch", "id", "FK_waste_contractor_industry_branch_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.SET_NULL);

            // community receives the same six address columns, with the same names and types, as
            // waste_contractor.
            OnMessageAnnounced("Füge Spalten zur Tabelle COMMUNITY hinzu ");
            MySqlSchema.AddColumn(connection, connection.Database, "community", "street", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "housenumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "zipcode", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "city", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "state", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, null);            
            // Same nullable branch link as on waste_contractor.
            MySqlSchema.AddColumn(connection, connection.Database, "community", "industry_branch_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false,"NULL", null);

            OnMessageAnnounced("Füge Foreign Key zur Tabelle COMMUNITY hinzu ");
            // Deleting a branch sets this community reference to NULL as well.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "community", "industry_branch_id", "industry_branch", "id", "FK_community_industry_branch_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.SET_NULL);

            // dump_location.community_id passes null as its default, while both industry_branch_id
            // columns pass the string NULL.
            OnMessageAnnounced("Füge Spalten zur Tabelle DUMP_LOCATION hinzu ");
            // The column must be added before the foreign key that uses it; it stays nullable so
            // existing dump locations need no community.
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "community_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, null);


            OnMessageAnnounced("Füge Foreign Key zur Tabelle DUMP_LOCATION hinzu ");
            // Removing a community sets community_id to NULL on its dump locations.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location", "community_id", "community", "id", "FK_dump_location_community_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.SET_NULL);


            // Every reference column is required, so each waste flow row must point to existing
            // parties, locations, a fraction and a weighing event.
            OnMessageAnnounced("Erstelle Tabelle WASTE_FLOW_DATA für EDM Daten");

            // create database node 
            List<ColumnSchema> colsWasteFlowData = new List<ColumnSchema>();
            // id is the only column with both flags set to true. It is also the name passed as the
            // last CreateTable argument.
            colsWasteFlowData.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            colsWasteFlowData.Add(new ColumnSchema("hand_over_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("hand_over_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("hand_over_installation_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("take_over_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("take_over_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("take_over_installation_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            // reporter_identification is the only column with its first flag false and the only
            // Text column in the table.
            colsWasteFlowData.Add(new ColumnSchema("reporter_identification", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsWasteFlowData.Add(new ColumnSchema("fraction_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            // weight_net is a Double, so net weights are stored as floating-point values without a
            // fixed decimal scale.
            colsWasteFlowData.Add(new ColumnSchema("weight_net", MySql.Data.MySqlClient.MySqlDbType.Double, true, false));            
            colsWasteFlowData.Add(new ColumnSchema("time", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false));
            colsWasteFlowData.Add(new ColumnSchema("status", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            colsWasteFlowData.Add(new ColumnSchema("booking_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false));
            // Booking and procedure types are 64-bit integers, unlike the other codes.
            colsWasteFlowData.Add(new ColumnSchema("booking_type", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false));
            colsWasteFlowData.Add(new ColumnSchema("procedure_type", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false));
            // last_change and creation_date are two more DateTime columns beside time and
            // booking_date; this step writes no rows, so nothing fills them here.
            colsWasteFlowData.Add(new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false));
            colsWasteFlowData.Add(new ColumnSchema("creation_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false));
            // weighing_event_id is the last column in the list, and it gets its foreign key near
            // the end of the method.
            colsWasteFlowData.Add(new ColumnSchema("weighing_event_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));

            // All columns must exist before the foreign keys below are added.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", colsWasteFlowData, "id");

            // All eight keys reference tables this step does not create (waste_contractor,
            // vehicle_location, dump_location, weighing_event and fraction), so each of them must
            // already exist with an id column.
            OnMessageAnnounced("Füge Foreign Keys zur Tabelle WASTE_FLOW_DATA hinzu ");
            // With NO_ACTION on both update and delete, a referenced row cannot be removed while
            // waste flow data still points to it.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "hand_over_id", "waste_contractor", "id", "FK_waste_flow_data_hand_over_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            // On the hand-over side, the location column references vehicle_location and the
            // installation column references dump_location.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "hand_over_location_id", "vehicle_location", "id", "FK_waste_flow_data_hand_over_location_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "hand_over_installation_id", "dump_location", "id", "FK_waste_flow_data_hand_over_installation_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            // This key references waste_contractor, as the hand-over
            // side does.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "take_over_id", "waste_contractor", "id", "FK_waste_flow_data_take_over_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            // The installation and location columns point to vehicle_location and dump_location in
            // the opposite pairing from the hand-over side.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "take_over_installation_id", "vehicle_location", "id", "FK_waste_flow_data_take_over_installation_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "take_over_location_id", "dump_location", "id", "FK_waste_flow_data_take_over_location_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
            // Each constraint name is FK_waste_flow_data_ followed by its column name, so the
            // eight names stay distinct from one another and from the keys added earlier in this
            // step.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "weighing_event_id", "weighing_event", "id", "FK_waste_flow_data_weighing_event_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);            
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waste_flow_data", "fraction_id", "fraction", "id", "FK_waste_flow_data_fraction_id", ForeignKeyAction.NO_ACTION, ForeignKeyAction.NO_ACTION);
        }
    }
}
