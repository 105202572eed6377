/*
 * Version 320 schema step: creates customer_group and links customer to it, drops
 * customer.groupname, adds four integer columns to collection_tariff, creates
 * collection_tariff_link as a table of tariff pairs, gives bin_service_info a reference to a
 * tariff and adds a JSON column to order. Each foreign key is added only after both its column and
 * the referenced table exist. Several calls cast the connection to MySqlConnection, so a
 * connection of any other type ends the run with an InvalidCastException.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate320 : DatabaseUpdate
    {
        public DatabaseUpdate320() : base(320)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle „customer_group“…");
            // The created and last_change columns get CURRENT_TIMESTAMP as their default, so
            // inserts may leave them out; id is the primary key.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "customer_group", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true),
                new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, true),
                new ColumnSchema("external_id", MySql.Data.MySqlClient.MySqlDbType.VarChar),
                new ColumnSchema("created", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("deleted", MySql.Data.MySqlClient.MySqlDbType.DateTime),
                new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
            }, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Füge Spalte „customer.group_id“ hinzu…");
            // The column is placed right after customer.description and has to exist before the
            // foreign key on it is added.
            MySqlSchema.AddColumn(connection, connection.Database, "customer", "group_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, "AFTER description");

            // With Restrict on both actions, a customer_group row cannot be deleted or have its id
            // changed while a customer still refers to it.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "customer", "group_id", "customer_group", "id", 
                "FK_customer_customer_group", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Lösche ungenutzte Spalte „customer.groupname“…");
            // Dropping the column discards whatever values it still held; nothing here copies them
            // into customer_group first.
            MySqlSchema.DropColumn(connection, "customer", "groupname");

            OnMessageAnnounced("Füge Spalte „collection_tariff.service_type“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "service_type", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true);

            OnMessageAnnounced("Füge Spalte „collection_tariff.service_billing_model“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "service_billing_model", MySql.Data.MySqlClient.MySqlDbType.Int32);
            
            OnMessageAnnounced("Füge Spalte „collection_tariff.season_start“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "season_start", MySql.Data.MySqlClient.MySqlDbType.Int32);
            
            OnMessageAnnounced("Füge Spalte „collection_tariff.season_end“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "season_end", MySql.Data.MySqlClient.MySqlDbType.Int32);

            OnMessageAnnounced("Erstelle neue Tabelle „collection_tariff_link“…");
            // Each row pairs two tariffs, and both columns reference collection_tariff.id through
            // the keys below.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "collection_tariff_link", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true),
                new ColumnSchema("created", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("collection_tariff_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false),
                new ColumnSchema("linked_collection_tariff_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false),
            }, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);
            
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collection_tariff_link", "collection_tariff_id", "collection_tariff", "id", 
                "FK_collection_tariff_id_collection_tariff", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collection_tariff_link", "linked_collection_tariff_id", "collection_tariff", "id", 
                "FK_linked_collection_tariff_id_collection_tariff", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            // The unique key keeps the same link from being stored twice, but order counts: (1, 2)
            // and (2, 1) are different keys and may both exist.
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "collection_tariff_link", new List<string>() { "collection_tariff_id", "linked_collection_tariff_id" }, "UNIQUE_collection_tariff_id_linked_collection_tariff_id");

            OnMessageAnnounced("Neue Spalte 'bin_service_info.tariff_id'");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_service_info", "tariff_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
            // The column is added before its key; any non-null tariff_id must then match an
            // existing collection_tariff.id.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "bin_service_info", "tariff_id", "collection_tariff", "id", 
                "FK_tariff_id_collection_tariff", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Füge Spalte „order.additional_geojson“ hinzu…");
            // The JSON column type makes MySQL reject values that are not valid JSON.
            MySqlSchema.AddColumn(connection, connection.Database, "order", "additional_geojson", MySql.Data.MySqlClient.MySqlDbType.JSON);
        }
    }
}
