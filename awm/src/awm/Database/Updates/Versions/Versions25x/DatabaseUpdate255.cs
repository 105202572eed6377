/*
 * Upgrade 255 only widens the collection_tariff table, reading or changing no rows, with one
 * MySqlSchema.AddColumn call per new column on the connection given to Execute. The same four
 * false flags and NULL default appear on every call, so only the column name and type vary. Of the
 * twelve columns, amount and tax_rate are Double and the other ten are VarChar.
 */
using zalnetec.awm.Database.Brokers;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using zalnetec.awm.Waste;
using System.Data;
using System;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    /// <summary>
    /// Schema upgrade 255 adds optional pricing and accounting columns to collection_tariff.
    /// </summary>
    public class DatabaseUpdate255 : DatabaseUpdate
    {
        /// <summary>
        /// Passes 255 to the DatabaseUpdate base, the number that sets this upgrade apart from 253
        /// and 254.
        /// </summary>
        public DatabaseUpdate255() : base(255) { }

        /// <summary>
        /// Unlike 253 and 254, this upgrade copies or backfills no data, because every new column
        /// may stay NULL.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge zusätzliche Spalten zur Tabelle COLLECTION_TARIFF hinzu");
            // All new columns default to NULL, so existing tariffs stay valid without a backfill.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "amount", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "NULL");
            // Together with amount, this is one of the two numeric columns, both stored as Double.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "tax_rate", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "NULL");
            // groupname and category each get an external_ twin column of the same type, added
            // right after it.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "groupname", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "external_groupname", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "category", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "external_category", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            // From here on, six VarChar columns hold the account number and the cost codes, added
            // one at a time in this order.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "account_number", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "cost_center", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "cost_type", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "cost_location", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "cost_payer", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "cost_process", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");
        }
    }
}
