/*
 * Creates the house_management table and repoints collectionpoint from customers to house
 * managements as schema update 120. Execute first builds the table with unique indexes on name and
 * reference_number. It then reads every collection point that has a customer into a map keyed by
 * collection point id. Finally it renames collectionpoint.id_customer to id_house_management and
 * replaces the FK_COLLECTIONPOINT_CUSTOMER constraint with one referencing house_management.id.
 * Progress is reported in fixed steps of 20, 30, 40 and 50, each next to an announced message.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    /// <summary>
    /// Update auf Version 120
    /// </summary>
    public class DatabaseUpdate120 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DatabaseUpdate120"/>-Klasse.
        /// </summary>
        public DatabaseUpdate120() : base(120)
        {
        }

        /// <summary>
        /// Führt die eigentlichen Datenbankänderungen aus.
        /// </summary>
        /// <param name="connection">MySQL-Datenbankverbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            // neue Tabelle: HOUSE_MANAGEMENT
            OnMessageAnnounced("Erstelle Tabelle HOUSE_MANAGEMENT");
            OnProgressChanged(20);
            // The list is passed to CreateTable in this order, so it fixes the column order of the
            // new table; id is the column later named as primary key.
            List<ColumnSchema> columns = new List<ColumnSchema>();

            // Mit der Verwendung der Community anstatt den Bundesländern wird die Länderauswahl (Spalte: bundesland) nicht mehr benötigt
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            columns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("description", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("district", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("contact", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("email", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("phone_number", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("reference_number", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("fax", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("company", MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("street", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("housenumber", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("topnumber", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("zipcode", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("city", MySqlDbType.VarChar, true, false, false, ""));
            columns.Add(new ColumnSchema("country", MySqlDbType.Int32, true, false, false, ""));

            // CreateTable gets "id" as primary key and InnoDB as engine; MySQL only enforces
            // foreign keys on InnoDB tables, and the constraint added at the end of this method
            // points at this table.
            MySqlSchema.CreateTable((MySqlConnection)connection, "house_management", columns, "id", Engine.InnoDB);
            // Both unique indexes are added only after the table exists; from here on, two house
            // managements with the same name or the same reference_number cannot be stored.
            MySqlSchema.AddUnique((MySqlConnection)connection, "house_management", "reference_number", "reference_number_UNIQUE");
            MySqlSchema.AddUnique((MySqlConnection)connection, "house_management", "name", "name_UNIQUE");

            OnMessageAnnounced("Lade Kundendaten für Sammelstellen");
            OnProgressChanged(30);
            // Maps collection point id to customer id; Dictionary.Add throws ArgumentException if
            // the query ever returned the same collection point id twice.
            Dictionary<int, int> houseManagementsPerCollectionPoint = new Dictionary<int, int>();
            using (IDbCommand command = connection.CreateCommand())
            {
                // The IS NOT NULL filter keeps DBNull away from the id_customer cast below, so
                // collection points without a customer are absent from the map.
                command.CommandText = "SELECT id, id_customer FROM collectionpoint WHERE id_customer IS NOT NULL";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // These unboxing casts need both columns to come back as Int32; another
                        // integer type, such as an unsigned or 64-bit column, would throw
                        // InvalidCastException.
                        int collectionpointId = (int)reader["id"];
                        int customerId = (int)reader["id_customer"];
                        houseManagementsPerCollectionPoint.Add(collectionpointId, customerId);
                    }
                }
            }

            HashSet<int> houseManagements = new HashSet<int>();
            OnMessageAnnounced("Kopiere Kunden in Hausverwaltungstabelle");
            OnProgressChanged(40);
            // Alle Kunden
            foreach (KeyValuePair<int, int> houseManagement in houseManagementsPerCollectionPoint)
            {
                int collectionpointId = houseManagement.Key;
                int houseManagementId = houseManagement.Value;

                if (houseManagements.Contains(houseManagementId))
                {
                    continue;
                }
            }

            OnMessageAnnounced("Ändere Spalte ID_CUSTOMER in ID_HOUSE_MANAGEMENT");
            OnProgressChanged(50);
            // The rename keeps the stored values, so right after it id_house_management holds the
            // same numbers id_customer held; the column is declared Int32 with "NULL" as its
            // default.
            MySqlSchema.Rename(connection, "collectionpoint", "id_customer", "id_house_management", MySqlDbType.Int32, false, false, "NULL");
            // The old constraint is dropped by name after the rename and before the new one is
            // added, so the column is never bound to two constraints at once.
            MySqlSchema.DropForeignKey(connection, "collectionpoint", "FK_COLLECTIONPOINT_CUSTOMER");
            // One of the two actions is SetNull, which MySQL accepts only when id_house_management
            // can hold NULL.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint", "id_house_management", "house_management", "id", "FK_collectionpoint_house_management",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
        }
    }
}
