/*
 * Schema step 157. It moves the header data of each order_item row into a new orders table and
 * links items and time windows to it. It then adds a customer location time-window table and a
 * vehicle kind column. The order of steps carries the data: orders is created and filled from
 * order_item first, the old keys and columns on order_item are dropped next, and only then are
 * order_time_window and order_item pointed at orders. Because each order takes its item's id,
 * every row keeps its links without any id mapping.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate157 : DatabaseUpdate
    {
        public DatabaseUpdate157()
            : base(157)
        {
        }
        protected override void Execute(IDbConnection connection)
        {
            // customer_id is new on orders and stays empty for copied rows. The copy below fills
            // only id, reference_number, due_date and customer_location_id.
            OnMessageAnnounced("Erstelle Tabelle ORDERS");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            columns.Add(new ColumnSchema("reference_number", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, "NULL"));
            columns.Add(new ColumnSchema("comment", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, "NULL"));
            columns.Add(new ColumnSchema("created_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"));
            columns.Add(new ColumnSchema("due_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, "NULL"));
            columns.Add(new ColumnSchema("customer_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("customer_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL"));
            // This MySQL expression stamps last_change when a row is inserted and again on every
            // update of that row.
            columns.Add(new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "orders", columns, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);
            // A unique key with the same name is dropped from order_item below. MySQL scopes index
            // names to their table, so both keys can exist while the copy runs.
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "orders", "reference_number", "UNIQUE_orders_reference_number");
            // The second action of both customer keys is SET_NULL, whereas the other keys in this
            // step use NO_ACTION for both actions.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "orders", "customer_location_id", "customer_location", "id", "FK_orders_customer_location", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.SET_NULL);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "orders", "customer_id", "customer", "id", "FK_orders_customer", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.SET_NULL);

            // Each item's header data is copied to an order with the same id, so existing item ids
            // stay valid as order ids.
            MySqlQueryHelper.Execute("INSERT INTO orders (id, reference_number, due_date, customer_location_id) SELECT id, reference_number, due_date, customer_location_id FROM order_item", connection);

            // The foreign key and unique key must go before their columns are dropped. Data in
            // these columns has been copied to orders above.
            OnMessageAnnounced("Entferne unnötige Spalten aus Tabelle ORDER__ITEM");
            MySqlSchema.DropForeignKey(connection, "order_item", "FK_order_customer_location");
            MySqlSchema.DropUniqueKey((MySql.Data.MySqlClient.MySqlConnection)connection, "order_item", "UNIQUE_orders_reference_number");
            // For example, item 42 keeps its row and id. Its reference number, due date and
            // location are from now on read from orders row 42.
            MySqlSchema.DropColumn(connection, "order_item", "customer_location_id");
            MySqlSchema.DropColumn(connection, "order_item", "reference_number");
            MySqlSchema.DropColumn(connection, "order_item", "due_date");

            OnMessageAnnounced("Füge neue Spalten in Tabelle ORDER__ITEM hinzu");
            // Existing items get "0" in count.
            MySqlSchema.AddColumn(connection, connection.Database, "order_item", "count", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Verknüpfe Tabelle ORDER__TIME__WINDOW mit neuer Tabelle ORDERS");
            // The old key ties this column to order_item, so it has to be removed before the
            // column is renamed and pointed at orders.
            MySqlSchema.DropForeignKey(connection, "order_time_window", "FK_order_time_window_order");
            // Existing values are kept under the new name. They were item ids, and each item's
            // order was created above with the same id, so they match orders ids.
            MySqlSchema.Rename(connection, "order_time_window", "order_item_id", "orders_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL");
            // InnoDB checks the existing orders_id values when this key is added. The key must
            // therefore come after the rename and after orders has been filled.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "order_time_window", "orders_id", "orders", "id", "FK_order_time_window_orders", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            OnMessageAnnounced("Füge Spalte ORDERS__ID der Tabelle ORDER__ITEM hinzu");
            // Null by default; existing items are linked to the order created from them.
            MySqlSchema.AddColumn(connection, connection.Database, "order_item", "orders_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, null);
            // Item 42 gets orders_id 42, the row the INSERT above made from it. The key added next
            // checks these values against orders.
            MySqlQueryHelper.Execute("UPDATE order_item SET orders_id = id", connection);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "order_item", "orders_id", "orders", "id", "FK_order_item_orders", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);
            
            OnMessageAnnounced("Tabelle CUSTOMER__LOCATION__TIME__WINDOW wird erstellt");
            List<ColumnSchema> columnsCustomerLocationTimeWindow = new List<ColumnSchema>();
            columnsCustomerLocationTimeWindow.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            columnsCustomerLocationTimeWindow.Add(new ColumnSchema("time_window_start", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsCustomerLocationTimeWindow.Add(new ColumnSchema("time_window_end", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columnsCustomerLocationTimeWindow.Add(new ColumnSchema("customer_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false));
            // This uses the same three-column time-window layout as the depot and dump location
            // windows, keyed to customer_location.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "customer_location_time_window", columnsCustomerLocationTimeWindow, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "customer_location_time_window", "customer_location_id", "customer_location", "id", "FK_custloc_time_window_customer_location", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);

            OnMessageAnnounced("Füge Spalte KIND zur Tabelle VEHICLE hinzu");
            // Existing vehicles get "NULL" in kind rather than a number.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "kind", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL");
        }
    }
}
