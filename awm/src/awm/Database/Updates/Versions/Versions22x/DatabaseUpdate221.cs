/*
 * Schema update 221 reshapes bulky_waste_order: it adds three text columns that default to NULL,
 * then removes a foreign key, its index and five columns. Afterwards it adds a last_change
 * timestamp to bulky_waste_order_item. The removals are ordered so that no constraint still relies
 * on what is being dropped.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    public class DatabaseUpdate221 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate221() : base(221)
        { }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge neue Spalten zur Tabelle BULKY_WASTE_ORDER hinzu");

            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "order_number", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_external_id", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "external_number", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL", null);

            OnMessageAnnounced("Lösche Spalten aus der Tabelle BULKY_WASTE_ORDER");

            // The constraint is dropped before the index of the same name, because MySQL will not
            // drop an index that a foreign key still relies on.
            MySqlSchema.DropForeignKey(connection, "bulky_waste_order", "FK_bulky_waste_order_vehicle_executed");
            MySqlSchema.DropIndex(connection, "bulky_waste_order", "FK_bulky_waste_order_vehicle_executed");


            // Dropping these five columns discards their stored values, and nothing in this update
            // brings them back.
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "execution_date");
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "execution_vehicle_id");
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "state");
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "comment");
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "sequence");

            OnMessageAnnounced("Füge neue Spalte zur Tabelle BULKY_WASTE_ORDER_ITEM hinzu");

            // With CURRENT_TIMESTAMP as the default, rows that already exist get the time this
            // update runs as their value.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, false,false,true, false, "CURRENT_TIMESTAMP", null);

        }
    }
}
