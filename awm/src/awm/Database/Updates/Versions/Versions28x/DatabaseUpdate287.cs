/*
 * Schema update 287 adds four pickup point address columns to bulky_waste_address, an invoice
 * phone number to bulky_waste_order, and a fraction_id column with a foreign key to fraction on
 * bulky_waste_article. If that key can't be created, the MySQL error is turned into an exception
 * with a German explanation.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x
{
    public sealed class DatabaseUpdate287 : DatabaseUpdate
    {
        public DatabaseUpdate287() : base(287)
        {
        }

        protected override void Execute(IDbConnection connection)
        {

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_address.pickup_point_street“ hinzu.");
            // Each pickup column is placed AFTER the one added just before it, so these calls must
            // stay in this order. The table ends up with longitude, pickup_point_street,
            // pickup_point_housenumber, pickup_point_zipcode and pickup_point_city in sequence.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_street", MySqlDbType.VarChar, false, false, false, false, null, "AFTER longitude");

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_address.pickup_point_housenumber“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_housenumber", MySqlDbType.VarChar, false, false, false, false, null, "AFTER pickup_point_street");

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_address.pickup_point_zipcode“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_zipcode", MySqlDbType.VarChar, false, false, false, false, null, "AFTER pickup_point_housenumber");

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_address.pickup_point_city“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_city", MySqlDbType.VarChar, false, false, false, false, null, "AFTER pickup_point_zipcode");

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_order.invoice_phone_number“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_phone_number", MySqlDbType.VarChar, false, false, false, false, null, "AFTER invoice_email");

            this.OnMessageAnnounced("Füge Spalte „bulky_waste_article.fraction_id“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_article", "fraction_id", MySqlDbType.Int32, false, false, true, false, null, "AFTER name");
            try
            {
                // Adding the key checks every existing row, so fraction_id values that match no
                // fraction row make MySQL throw here.
                MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_article", "fraction_id", "fraction", "id", "FK_bulky_waste_article_fraction_id",
                           ForeignKeyAction.NoAction,
                           ForeignKeyAction.Cascade);
            }
            catch (MySqlException ex)
            {
                // The text names the table and column and says that rows present before the update
                // block the key. The caught exception is formatted into the message through
                // ToString rather than kept as InnerException.
                throw new Exception(string.Format("Der neue Foreign Key in der Tabelle {0} für die Spalte {1} konnte nicht angelegt werden, da bereits Einträge vor dem Update in dieser Tabelle vorhanden waren.\r\n {2}", "bulky_waste_article", "fraction_id", ex));
            }
        }
    }
}
