/*
 * Schema update 274 replaces the foreign keys from sixteen tables to fraction. It first drops
 * seventeen existing keys, then adds seventeen new ones on the same tables, each from that table's
 * fraction column to fraction.id. Every drop runs before any add. This order matters because five
 * new keys reuse the name of a dropped key, and MySQL requires foreign key names to be unique
 * within a schema. The tour table gets two keys, one for each of its two fraction columns.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate274 : DatabaseUpdate
    {
        public DatabaseUpdate274() : base(274)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Lösche Foreign Keys auf Fraktion");
            // The key on bin is dropped under the name FK_collection_vat_fraction and re-added
            // further down as FK_bin_fraction_id. Each drop has to name the constraint exactly as
            // it exists in the database.
            MySqlSchema.DropForeignKey(connection, "bin", "FK_collection_vat_fraction");
            MySqlSchema.DropForeignKey(connection, "bin_snapshot", "FK_bin_snapshot_fraction");
            MySqlSchema.DropForeignKey(connection, "bulky_waste_order_item", "FK_bulky_waste_order_item_fraction_id");
            MySqlSchema.DropForeignKey(connection, "clusterset", "FK_clusterset_fraction");
            MySqlSchema.DropForeignKey(connection, "collection_tariff", "FK_collection_tariff_fraction");
            MySqlSchema.DropForeignKey(connection, "collectionpoint", "FK_collectionpoint_id_fraction");
            MySqlSchema.DropForeignKey(connection, "complaint_category", "FK_complaint_category_fraction");
            MySqlSchema.DropForeignKey(connection, "complaint_type", "FK_complaint_type_fraction");
            MySqlSchema.DropForeignKey(connection, "disposal", "FK_disposal_fraction");
            MySqlSchema.DropForeignKey(connection, "driver_notification_list", "FK_driver_notification_list_fraction");
            MySqlSchema.DropForeignKey(connection, "dump_location_fractions", "FK_dumplocation_fractions_id_fraction");
            MySqlSchema.DropForeignKey(connection, "facility_fraction", "FK_facility_fraction_fraction_id");
            // tour has two keys to fraction, one on id_first_fraction and one on
            // id_second_fraction, so both are dropped here and both are re-added below.
            MySqlSchema.DropForeignKey(connection, "tour", "FK_tour_id_first_fraction");
            MySqlSchema.DropForeignKey(connection, "tour", "FK_tour_id_second_fraction");
            MySqlSchema.DropForeignKey(connection, "waste_flow_data", "FK_waste_flow_data_fraction_id");
            MySqlSchema.DropForeignKey(connection, "waste_flow_partition", "FK_waste_flow_partition_fraction_id");
            MySqlSchema.DropForeignKey(connection, "weighing_event", "FK_weighing_event_fraction_id");

            // The new names mostly follow FK_<table>_fraction_id, with exceptions such as
            // FK_tour_first_fraction_id on id_first_fraction. Adding a key checks the existing
            // rows, so a fraction value that matches no fraction row makes that call throw.
            this.OnMessageAnnounced("Füge Foreign Keys für Fraktion hinzu");


            // The first action is NoAction and the second is Cascade here and in every key below.
            // This differs from the NoAction/NoAction pairs used for the newly created tables in
            // updates 261 and 275.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin", "fraction_id", "fraction", "id", "FK_bin_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_snapshot", "fraction_id", "fraction", "id", "FK_bin_snapshot_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item", "fraction_id", "fraction", "id", "FK_bulky_waste_order_item_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "clusterset", "fraction_id", "fraction", "id", "FK_clusterset_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_tariff", "fraction_id", "fraction", "id", "FK_collection_tariff_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            // collectionpoint and dump_location_fractions keep their column named id_fraction;
            // only the constraint name changes to the fraction_id form.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint", "id_fraction", "fraction", "id", "FK_collectionpoint_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint_category", "fraction_id", "fraction", "id", "FK_complaint_category_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint_type", "fraction_id", "fraction", "id", "FK_complaint_type_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "disposal", "fraction_id", "fraction", "id", "FK_disposal_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "driver_notification_list", "fraction_id", "fraction", "id", "FK_driver_notification_list_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "dump_location_fractions", "id_fraction", "fraction", "id", "FK_dump_location_fraction_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "facility_fraction", "fraction_id", "fraction", "id", "FK_facility_fraction_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "id_first_fraction", "fraction", "id", "FK_tour_first_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "id_second_fraction", "fraction", "id", "FK_tour_second_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_data", "fraction_id", "fraction", "id", "FK_waste_flow_data_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_partition", "fraction_id", "fraction", "id", "FK_waste_flow_partition_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            // If this add or an earlier one throws, all drops have already run before it. Because
            // MySQL commits schema changes implicitly, the remaining tables are then left without
            // a key to fraction.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "fraction_id", "fraction", "id", "FK_weighing_event_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
        }
    }
}
