/*
 * Adds four columns to bulky_waste_order_item and one to bulky_waste_order. It then creates
 * bulky_waste_order_item_picture, whose rows hold an image LongBlob and point to an order item.
 * The picture table is created before its foreign key is added, because the key needs both tables
 * to be present. Every step casts or uses the same connection and schema, taken from
 * connection.Database.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate237 : DatabaseUpdate
    {
        public DatabaseUpdate237() : base(237)
        {
        }
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge neue Spalten zur Tabelle BULKY_WASTE_ORDER_ITEM hinzu");
            // Each AddColumn call here passes four false flags and no trailing value, unlike
            // update 235, which passes "0" after them.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "volume", MySqlDbType.Double, false, false, false, false);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "execution_volume", MySqlDbType.Double, false, false, false, false);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "synchronisation_state", MySqlDbType.Int32, false, false, false, false);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "signature", MySqlDbType.LongBlob, false, false, false, false);

            OnMessageAnnounced("Füge neue Spalte zur Tabelle BULKY_WASTE_ORDER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "pickup_point_description", MySqlDbType.Text, false, false, false, false);

            OnMessageAnnounced("Erstelle Tabelle BULKY_WASTE_ORDER_ITEM_PICTURE");
            // The id column gets a fifth constructor argument, false, which the other two columns
            // leave out.
            List<ColumnSchema> tableColumns = new List<ColumnSchema>() {     
                new ColumnSchema("id", MySqlDbType.Int32, true, true, false ), 
                new ColumnSchema("image", MySqlDbType.LongBlob, true, false ), 
                new ColumnSchema("bulky_waste_order_item_id", MySqlDbType.Int32, true, false ) };
             MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_order_item_picture", tableColumns, "id", Engine.InnoDB);
             // The Cascade and NoAction pair is the same one used for the route_status keys in
             // update 234.
             MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item_picture", "bulky_waste_order_item_id", "bulky_waste_order_item", "id", "FK_bulky_waste_order_item_picture_bulky_waste_order_item_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);
        }
    }
}
