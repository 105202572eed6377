/*
 * Splits bulky waste order items that share one order into separate orders, then makes order_id
 * unique on the item table. InsertBulkyWasteOrders reads every item whose order already has an
 * item with a lower id. For each such item it builds a copy of that order under a fresh id and
 * records the item-to-new-order pair in a session temporary table. Inside one transaction it
 * inserts the copies, fills the mapping table and rewrites each item's order_id from it. Only
 * after that does Execute add the unique key, since any order_id still shared by two items would
 * make the key creation fail.
 */
using System.Data;
using System.Linq;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using MySql.Data.Types;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.6 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate306 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate306() : base(306)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Ergänze Sperrmüllaufträge und Unique-Key für bulky_waste_order_item.order_id");
            InsertBulkyWasteOrders(connection);
            MySqlSchema.AddUnique((MySqlConnection)connection, "bulky_waste_order_item", "order_id", "UNIQUE_bulky_waste_order_item_order_id");
        }

        /// <summary>
        /// One command object is reused for every query, so CommandText is overwritten step by
        /// step. The reader must be disposed before the next command runs, because the connection
        /// carries only one open reader at a time.
        /// </summary>
        private void InsertBulkyWasteOrders(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                //Ermittle die max-id. Dort fängt die tmp-ID an
                command.CommandText = "SELECT max(id) FROM bulky_waste_order";
                // max(id) comes back as DBNull when bulky_waste_order has no rows; otherwise new
                // ids start one above it, e.g. a largest id of 120 gives 121 for the first copied
                // order.
                var temporaryOrderId = command.ExecuteScalar();
                int tempId;
                if (System.DBNull.Value.Equals(temporaryOrderId))
                {
                    tempId = 1;
                }
                else
                {
                    tempId = (int) temporaryOrderId + 1;
                }

                // Shared prefix of the bulk insert; the column order here must match the order of
                // values built for each row further down.
                var insertQueryBase = @" INSERT INTO bulky_waste_order 
      (id, planned_date, description, zone_id, invoice_status, last_change, 
      tour_id, address_id,customer,useraccount,created,invoice_street,invoice_housenumber,
      invoice_topnumber,invoice_zipcode,invoice_city,invoice_country,invoice_email,invoice_phone_number,
      order_number,invoice_external_id,external_id, pickup_point_description,send_email,email_sent) 
 VALUES";
                var insertStatements = new System.Collections.Generic.List<string>();
                var tempTableName = "tmp_order_id_assignment";
                
                // IF NOT EXISTS plus the TRUNCATE below let the step run again on the same
                // connection: a temporary table lives as long as the session, so mapping rows from
                // an earlier run are emptied instead of causing an error.
                command.CommandText = string.Format(
                    "CREATE TEMPORARY TABLE IF NOT EXISTS " + tempTableName + " (order_item_id  INT NOT NULL, order_id INT NOT NULL)");
                command.ExecuteNonQuery();
                command.CommandText = "TRUNCATE " + tempTableName;
                command.ExecuteNonQuery();
                // Each row of this insert pairs an item id with the id of the order copy created
                // for it.
                var updateBase = "INSERT INTO " + tempTableName + " (order_item_id, order_id) VALUES";
                var updateStatements = new System.Collections.Generic.List<string>();
                //Ermittle die Aufträge, welche an ein doppelten order_id hängen. Davon lege ein eigenen Auftrag an
                
                command.CommandText = @"    SELECT DISTINCT o.*, duplicate.id AS order_item_id FROM bulky_waste_order_item duplicate
    INNER JOIN bulky_waste_order_item item ON item.order_id = duplicate.order_id AND item.id < duplicate.id
    INNER JOIN bulky_waste_order o ON duplicate.order_id = o.id;";

                // The query yields one row per item that shares its order with an item of lower
                // id, and the lowest-id item keeps the original order. Example: order 5 with items
                // 10, 11 and 12 joins item 11 once and item 12 twice (against 10 and 11); DISTINCT
                // folds item 12's identical rows, so items 11 and 12 each get one copy.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // planned_date, last_change, created and invoice_status are cast without a
                        // DBNull check, so each selected order needs values in them. Dates are
                        // written as quoted year-month-day hour:minute:second literals.
                        var plannedDate = string.Format("'{0:yyyy-MM-dd HH:mm:ss}'",
                            ((MySqlDateTime) reader["planned_date"]).Value);
                        // Nullable text columns become quoted literals escaped by
                        // MySqlHelper.EscapeString, or C# null, which the row template turns into
                        // SQL null; integer columns are written unquoted.
                        var description = (reader["description"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["description"]) + "'"
                            : null;
                        var zoneId = (reader["zone_id"] != System.DBNull.Value)
                            ? string.Format("{0}", (int) reader["zone_id"])
                            : null;
                        var invoiceStatus = (int) reader["invoice_status"];
                        var lastChange = string.Format("'{0:yyyy-MM-dd HH:mm:ss}'",
                            ((MySqlDateTime) reader["last_change"]).Value);
                        var tourId = (reader["tour_id"] != System.DBNull.Value)
                            ? string.Format("{0}", (int) reader["tour_id"])
                            : null;
                        var addressId = (reader["address_id"] != System.DBNull.Value)
                            ? string.Format("{0}", (int) reader["address_id"])
                            : null;
                        var customer = (reader["customer"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["customer"]) + "'"
                            : null;
                        var useraccount = (reader["useraccount"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["useraccount"]) + "'"
                            : null;
                        var created = string.Format("'{0:yyyy-MM-dd HH:mm:ss}'",
                            ((MySqlDateTime) reader["created"]).Value);
                        var invoiceStreet = (reader["invoice_street"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_street"]) + "'"
                            : null;
                        var invoiceHousenumber = (reader["invoice_housenumber"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_housenumber"]) + "'"
                            : null;
                        var invoiceTopnumber = (reader["invoice_topnumber"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_topnumber"]) + "'"
                            : null;
                        var invoiceZipcode = (reader["invoice_zipcode"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_zipcode"]) + "'"
                            : null;
                        var invoiceCity = (reader["invoice_city"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_city"]) + "'"
                            : null;
                        var invoiceCountry = (reader["invoice_country"] != System.DBNull.Value)
                            ? string.Format("{0}", (int) reader["invoice_country"])
                            : null;
                        var invoiceEmail = (reader["invoice_email"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_email"]) + "'"
                            : null;
                        var invoicePhone = (reader["invoice_phone_number"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_phone_number"]) + "'"
                            : null;
                        var orderNumber = (reader["order_number"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["order_number"]) + "'"
                            : null;
                        var invoiceExternalId = (reader["invoice_external_id"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["invoice_external_id"]) + "'"
                            : null;
                        var external_id = (reader["external_id"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["external_id"]) + "'"
                            : null;
                        var pickupPointDescr = (reader["pickup_point_description"] != System.DBNull.Value)
                            ? "'" + MySqlHelper.EscapeString((string) reader["pickup_point_description"]) + "'"
                            : null;
                        var sendEmail = (reader["send_email"] != System.DBNull.Value)
                            ? string.Format("{0}", (int) reader["send_email"])
                            : null;
                        // email_sent is the only date column here that may be null.
                        var emailSent = (reader["email_sent"] != System.DBNull.Value)
                            ? string.Format("'{0:yyyy-MM-dd HH:mm:ss}'",
                                ((MySqlDateTime) reader["email_sent"]).Value)
                            : null;
                        // Each row reuses the original order's values except id, which is the
                        // current tempId, so the copy gets a fresh key.
                        insertStatements.Add($@"    ({tempId}, {plannedDate}, {description ?? "null"}, {zoneId ?? "null"}, {invoiceStatus}, {lastChange},
    {tourId ?? "null"}, {addressId ?? "null"}, {customer ?? "null"}, {useraccount ?? "null"}, {created}, {invoiceStreet ?? "null"}, {invoiceHousenumber ?? "null"},
    {invoiceTopnumber ?? "null"}, {invoiceZipcode ?? "null"}, {invoiceCity ?? "null"}, {invoiceCountry ?? "null"},{invoiceEmail ?? "null"}, {invoicePhone ?? "null"},
    {orderNumber ?? "null"}, {invoiceExternalId ?? "null"}, {external_id ?? "null"}, {pickupPointDescr ?? "null"}, {sendEmail ?? "null"}, {emailSent ?? "null"})");
                        // The mapping row uses the same reader row and the same tempId before it
                        // is advanced, so each item is paired with its own copy.
                        updateStatements.Add($"({reader["order_item_id"]}, {tempId})");
                        tempId++;
                    }
                }

                // Inserts, mapping and the final UPDATE commit together; on any exception the
                // transaction is rolled back and the exception rethrown, so the step fails as a
                // whole.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Rows are sent 1000 per statement, e.g. 2500 rows give three INSERTs at
                        // offsets 0, 1000 and 2000 holding 1000, 1000 and 500 rows; an empty list
                        // sends none.
                        var blockSize = 1000;
                        var offset = 0;
                        while (offset < insertStatements.Count)
                        {
                            command.CommandText = insertQueryBase +
                                                  string.Join(",", insertStatements.Skip(offset).Take(blockSize)) + ";";
                            command.ExecuteNonQuery();
                            offset += blockSize;
                        }

                        // The offset is reset so the mapping rows are batched the same way,
                        // starting from the first.
                        offset = 0;
                        while (offset < updateStatements.Count)
                        {
                            command.CommandText = updateBase +
                                                  string.Join(",", updateStatements.Skip(offset).Take(blockSize)) + ";";
                            command.ExecuteNonQuery();
                            offset += blockSize;
                        }

                        // Sets each mapped item's order_id to its copy's id through the temporary
                        // table; items not listed there keep their order.
                        command.CommandText =
                            $"UPDATE bulky_waste_order_item origTable JOIN "+tempTableName+" tmpTable ON origTable.id = tmpTable.order_item_id SET origTable.order_id = tmpTable.order_id;";
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        #endregion
    }
}
