/*
 * Runs schema update 232 across several tables. It adds debitor text columns to community,
 * waste_contractor and collectionpoint, and default_collection_tariff_id columns to
 * waste_contractor and fraction, each linked to collection_tariff. It adds a waste_contractor_id
 * column to vehicle, and collection_tariff_id and collectionpoint_id columns to weighing_event. It
 * then rebuilds the foreign keys of waste_flow_data and weighing_event by dropping a list of named
 * constraints and adding keys whose second action is Restrict instead of Cascade. At the end it
 * adds collectionvat.sensor_id and vehicle.usage_preference. Every column is created before the
 * key that references it, and each block is announced through OnMessageAnnounced.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate232 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Passes 232 to the base DatabaseUpdate as the version number of this update.
        /// </summary>
        public DatabaseUpdate232() : base(232) { }

        /// <summary>
        /// The same connection is used as IDbConnection for column and drop calls and cast to
        /// MySqlConnection for AddForeignKey. A non-MySQL connection therefore fails with
        /// InvalidCastException at the first key added.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte zur Tabelle community hinzu");
            // The trailing position argument used in update 231 is left out here. Only the
            // sensor_id column below states a position.
            MySqlSchema.AddColumn(connection, connection.Database, "community", "debitor", MySqlDbType.Text, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Füge Spalten zur Tabelle waste_contractor hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "debitor", MySqlDbType.Text, false, false, false, false, "NULL");
            // This column has to exist before the key at the next step can point it at
            // collection_tariff.id.
            MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "default_collection_tariff_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Füge in Tabelle waste_contractor Foreign Key hinzu");
            // The second action is Restrict rather than Cascade, so for the event it governs MySQL
            // refuses to change a collection_tariff row while a waste_contractor row still refers
            // to it.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_contractor", "default_collection_tariff_id", "collection_tariff", "id", "FK_waste_contractor_collection_tariff_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            
            OnMessageAnnounced("Füge Spalten zur Tabelle vehicle hinzu");
            // vehicle.waste_contractor_id is created as a nullable Int32 with default NULL, so
            // existing vehicles keep a NULL value and satisfy the key added next.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "waste_contractor_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Füge in Tabelle vehicle Foreign Key hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle", "waste_contractor_id", "waste_contractor", "id", "FK_vehicle_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            
            OnMessageAnnounced("Füge Spalten zur Tabelle fraction hinzu");
            // The fraction table gets the same default tariff column and key pattern as
            // waste_contractor above.
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "default_collection_tariff_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Füge in Tabelle fraction Foreign Key hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "fraction", "default_collection_tariff_id", "collection_tariff", "id", "FK_fraction_collection_tariff_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            
            OnMessageAnnounced("Füge Spalte zur Tabelle collectionpoint hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "debitor", MySqlDbType.Text, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Füge Spalten zur Tabelle weighing_event hinzu");
            // Both weighing_event columns are added here, well before the weighing_event key
            // rebuild further down that references them.
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "collection_tariff_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "collectionpoint_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            
            OnMessageAnnounced("Lösche Foreign Keys in Tabelle waste_flow_data");
            // The list covers the keys that update 231 created with Cascade on both actions, plus
            // the community, waste contractor, weighing event and fraction keys. Each name is
            // removed so it can be re-added below with the new actions.
            // FK_waste_flow_data_community_id and FK_waste_flow_data_waste_contractor_id are not
            // re-added in this method.
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_community_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_waste_contractor_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_community_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_waste_contractor_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_location_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_hand_over_facility_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_community_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_waste_contractor_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_location_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_take_over_facility_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_weighing_event_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_fraction_id");
            
            OnMessageAnnounced("Füge in Tabelle waste_flow_data Foreign Keys hinzu");
            // Same ten tables and columns as the keys that were just dropped; only the second
            // action changes. For example, a community row still referenced by
            // hand_over_community_id is blocked by Restrict instead of being propagated by
            // Cascade.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_community_id", "community", "id", "FK_waste_flow_data_hand_over_community_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_data_hand_over_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_location_id", "dump_location", "id", "FK_waste_flow_data_hand_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "hand_over_facility_id", "facility", "id", "FK_waste_flow_data_hand_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_community_id", "community", "id", "FK_waste_flow_data_take_over_community_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_data_take_over_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_location_id", "dump_location", "id", "FK_waste_flow_data_take_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "take_over_facility_id", "facility", "id", "FK_waste_flow_data_take_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            // weighing_event_id and fraction_id get keys to weighing_event and fraction here.
            // Their columns were made nullable in update 231, so rows with NULL there satisfy the
            // key.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "weighing_event_id", "weighing_event", "id", "FK_waste_flow_data_weighing_event_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "fraction_id", "fraction", "id", "FK_waste_flow_data_fraction_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            
            OnMessageAnnounced("Lösche Foreign Keys in Tabelle weighing_event");
            // Drops run in the order listed, including the names for collection_tariff_id and
            // collectionpoint_id, whose keys are added below under the same names. The
            // dump_location_id, facility_id and location_id constraint names are dropped without a
            // matching re-add in this method.
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_community_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_WEIGHING_EVENT_WASTE_CONTRACTOR_ID");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_community_tariff_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_dump_location_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_facility_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_fraction_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_hand_over_location_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_hand_over_facility_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_take_over_location_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_take_over_facility_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_location_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_tour_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_transporter_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_vehicle_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_collection_tariff_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_collectionpoint_id");
            
            OnMessageAnnounced("Füge in Tabelle weighing_event Foreign Keys hinzu");
            // Each key is recreated with Cascade as the first action and Restrict as the second,
            // referencing the id column of the named parent table.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "community_id", "community", "id", "FK_weighing_event_community_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "waste_contractor_id", "waste_contractor", "id", "FK_weighing_event_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "community_tariff_id", "community_tariff", "id", "FK_weighing_event_community_tariff_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "fraction_id", "fraction", "id", "FK_weighing_event_fraction_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "waste_contractor_id", "waste_contractor", "id", "FK_weighing_event_waste_contractor_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "hand_over_location_id", "dump_location", "id", "FK_weighing_event_hand_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "take_over_location_id", "dump_location", "id", "FK_weighing_event_take_over_location_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "hand_over_facility_id", "facility", "id", "FK_weighing_event_hand_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "take_over_facility_id", "facility", "id", "FK_weighing_event_take_over_facility_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "tour_id", "tour", "id", "FK_weighing_event_tour_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            // transporter_id references waste_contractor, the same parent table as
            // waste_contractor_id, so both columns must hold waste_contractor ids or NULL.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "transporter_id", "waste_contractor", "id", "FK_weighing_event_transporter_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "vehicle_id", "vehicle", "id", "FK_weighing_event_vehicle_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            // These two keys rely on the collection_tariff_id and collectionpoint_id columns added
            // to weighing_event earlier in this method.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "collection_tariff_id", "collection_tariff", "id", "FK_weighing_event_collection_tariff_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "collectionpoint_id", "collectionpoint", "id", "FK_weighing_event_collectionpoint_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            
            OnMessageAnnounced("Füge Spalte sensor_id zur Tabelle COLLECTIONVAT hinzu");
            // The last argument places the new column right after id_service using MySQL's AFTER
            // clause. The other AddColumn calls in this method pass no position.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "sensor_id", MySqlDbType.Text, false, false, false, false, "NULL", "AFTER id_service");
            
            OnMessageAnnounced("Füge Spalte usage_preference zur Tabelle VEHICLE hinzu");
            // usage_preference is added as an Int32 with default NULL, so existing vehicles start
            // without a value.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "usage_preference", MySqlDbType.Int32, false, false, false, false, "NULL");
        }
    }
}
