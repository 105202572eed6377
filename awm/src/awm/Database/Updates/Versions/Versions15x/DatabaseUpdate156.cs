/*
 * Schema step 156. It creates container_depot_inventory, container_depot_time_window,
 * dump_location_time_window and order_optimization_job, then adds columns to container_type and
 * collection_event and a foreign key on order_vehicle. Each new table is created before its keys.
 * Every key points at a table that must already exist: container_depot, container_type,
 * dump_location or order_item. Calls that create tables or keys cast the connection to
 * MySqlConnection, while AddColumn takes it as IDbConnection.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate156 : DatabaseUpdate
    {
        public DatabaseUpdate156()
            : base(156)
        {
        }
        /// <summary>
        /// No transaction wraps these calls, and MySQL commits DDL implicitly. A failure midway
        /// therefore leaves the earlier tables, keys and columns in place.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle CONTAINER__DEPOT__INVENTORY");
            // Each row pairs a depot and a container type with a count. Only id is a key here; the
            // depot and type pair gets no unique key in this step.
            List<ColumnSchema> columnsInventory = new List<ColumnSchema>();
            columnsInventory.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            columnsInventory.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("container_depot_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false));
            columnsInventory.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("container_type_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false));
            columnsInventory.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("count", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "container_depot_inventory", columnsInventory, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            // Both keys use NO_ACTION for both actions, so InnoDB refuses to delete a depot or
            // container type that is still listed in the inventory.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "container_depot_inventory", "container_depot_id", "container_depot", "id", "FK_containerdepotinventory_containerdepot_id", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "container_depot_inventory", "container_type_id", "container_type", "id", "FK_containerdepotinventory_containertype_id", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            OnMessageAnnounced("Erstelle Tabelle CONTAINER__DEPOT__TIMEWINDOW");
            List<ColumnSchema> columnsContainerDepotTimeWindow = new List<ColumnSchema>();
            columnsContainerDepotTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            // Window bounds are Int32 values with "0" for new rows. The same three-column shape is
            // repeated for dump locations below.
            columnsContainerDepotTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("time_window_start", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsContainerDepotTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("time_window_end", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsContainerDepotTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("container_depot_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "container_depot_time_window", columnsContainerDepotTimeWindow, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "container_depot_time_window", "container_depot_id", "container_depot", "id", "FK_container_depot_time_window_container_depot_id", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            // This is the same layout as the depot time-window table, with dump_location_id in
            // place of container_depot_id and its own named key.
            OnMessageAnnounced("Erstelle Tabelle DUMP__LOCATION__TIMEWINDOW");
            List<ColumnSchema> columnsDumpLocationTimeWindow = new List<ColumnSchema>();
            columnsDumpLocationTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            columnsDumpLocationTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("time_window_start", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsDumpLocationTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("time_window_end", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsDumpLocationTimeWindow.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("dump_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location_time_window", columnsDumpLocationTimeWindow, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location_time_window", "dump_location_id", "dump_location", "id", "FK_dump_location_time_window_dump_location_id", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            OnMessageAnnounced("Erstelle Tabelle ORDER__OPTIMIZATION__JOB");
            List<ColumnSchema> columnsOrderOptimizationJob = new List<ColumnSchema>();
            columnsOrderOptimizationJob.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            // guid uses the MySQL Guid type. It gets a unique key once the table exists, so a
            // second job with the same guid is rejected on insert.
            columnsOrderOptimizationJob.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("guid", MySql.Data.MySqlClient.MySqlDbType.Guid, true, false, false));
            // start and end carry no default argument in this list, unlike state.
            columnsOrderOptimizationJob.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("start", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, false));
            columnsOrderOptimizationJob.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("end", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, false));
            columnsOrderOptimizationJob.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("state", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "order_optimization_job", columnsOrderOptimizationJob, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            // The unique key is added after CreateTable because it refers to a column of the
            // finished table.
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "order_optimization_job", "guid", "UNIQUE_ORDER_OPT_JOB_GUID");

            OnMessageAnnounced("Füge Spalte CAN__ONLY__BE__STACKED__ON__TOP in Tabelle CONTAINER__TYPE hinzu");
            // This column is Int16, where the other new columns in this step use Int32. Existing
            // container types start at "0".
            MySqlSchema.AddColumn(connection, connection.Database, "container_type", "can_only_be_stacked_on_top", MySql.Data.MySqlClient.MySqlDbType.Int16, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte KIND in Tabelle CONTAINER__TYPE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "container_type", "kind", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Füge Foreign Key für Spalte ORDER__ITEM__ID in Tabelle ORDER__VEHICLE hinzu");
            // This key is laid on an existing table, so InnoDB checks the rows already in
            // order_vehicle. Any order_item_id without a matching order_item id makes the ALTER
            // fail, unless foreign key checks are switched off for the session.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "order_vehicle", "order_item_id", "order_item", "id", "FK_order_vehicle_orderitem_id", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            OnMessageAnnounced("Füge Spalte LIFTER in Tabelle COLLECTION__EVENT hinzu");
            // Existing collection events get "0" in lifter.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "lifter", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");
        }
    }
}
