/*
 * Reshapes the waste_flow_data table as schema update 231. It drops six foreign keys, renames
 * hand_over_id and take_over_id to hand_over_community_id and take_over_waste_contractor_id, and
 * adds hand_over_waste_contractor_id and take_over_community_id. It then attaches eight foreign
 * keys and finally alters twelve columns to an Int32, Double, DateTime or Int64 type with a NULL
 * default. Each stage is announced through OnMessageAnnounced before its schema calls run. The
 * order matters: old constraints go before their columns are renamed, and every column exists
 * before a key is placed on it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate231 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Passes 231 to the base DatabaseUpdate as the version number of this update.
        /// </summary>
        public DatabaseUpdate231() : base(231) { }

        /// <summary>
        /// All work happens on the single connection passed in, step by step; a failing schema call
        /// stops the remaining steps of this method.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            // Two of these names, FK_waste_flow_data_hand_over_location_id and
            // FK_waste_flow_data_take_over_location_id, are added again further down. Dropping
            // them first frees the names, because MySQL requires foreign key names to be unique
            // within a database.
            OnMessageAnnounced("Lösche falsche Foreign Keys aus db225 in Tabelle waste_flow_data");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_location_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_installation_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_location_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_installation_id");
            
            OnMessageAnnounced("Benenne Spalten in Tabelle waste_flow_data um");
            // The type and the NULL default go along with the new name, so this call also gives
            // each renamed column Int32 with default NULL.
            MySqlSchema.Rename(connection, "waste_flow_data", "hand_over_id", "hand_over_community_id", MySqlDbType.Int32, false, false, "NULL");
            MySqlSchema.Rename(connection, "waste_flow_data", "take_over_id", "take_over_waste_contractor_id", MySqlDbType.Int32, false, false, "NULL");
            
            OnMessageAnnounced("Füge Spalten zur Tabelle waste_flow_data hinzu");
            // connection.Database supplies the schema name of the open connection. The two new
            // columns complete the pairs, so both the hand_over side and the take_over side have a
            // community column and a waste contractor column.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_flow_data", "hand_over_waste_contractor_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "waste_flow_data", "take_over_community_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            
            OnMessageAnnounced("Füge in Tabelle waste_flow_data Foreign Keys hinzu");
            // AddForeignKey takes a MySqlConnection, so this cast throws InvalidCastException if
            // Execute receives any other IDbConnection. Both referential actions are Cascade here;
            // update 232 drops these same keys and re-adds them with Cascade and Restrict.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_community_id", "community", "id", "FK_waste_flow_data_hand_over_community_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_data_hand_over_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            // Location columns reference dump_location and facility columns reference facility, on
            // both the hand_over and take_over side.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_location_id", "dump_location", "id", "FK_waste_flow_data_hand_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_facility_id", "facility", "id", "FK_waste_flow_data_hand_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_community_id", "community", "id", "FK_waste_flow_data_take_over_community_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_data_take_over_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_location_id", "dump_location", "id", "FK_waste_flow_data_take_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_facility_id", "facility", "id", "FK_waste_flow_data_take_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            
            OnMessageAnnounced("Alle Spalten außer id und last_change in waste_flow_data sind nullable");
            // These calls follow the announced goal that every column except id and last_change
            // accepts NULL, passing each column's type again together with a NULL default.
            MySqlSchema.Modify(connection, "waste_flow_data", "hand_over_location_id", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "hand_over_facility_id", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "take_over_location_id", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "take_over_facility_id", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "fraction_id", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "weight_net", MySqlDbType.Double, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "time", MySqlDbType.DateTime, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "status", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "booking_date", MySqlDbType.DateTime, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "booking_type", MySqlDbType.Int64, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "procedure_type", MySqlDbType.Int64, false, "NULL");
            MySqlSchema.Modify(connection, "waste_flow_data", "weighing_event_id", MySqlDbType.Int32, false, "NULL");
        }
    }
}
