/*
 * Schema update 136 creates the street table and extends tables from earlier updates. Streets get
 * unique code and name columns. community gains tariff and inhabitant fields, weighing_event gains
 * a fraction reference and a column rename, collectionvat gains tariff and fill-level fields, and
 * the table collectionevent becomes collection_event with a new fill_level column. It depends on
 * weighing_event and community as created by update 135.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
    /// <summary>
    /// Erstellt Tabelle STREET und erweitert Tabelle COMMUNITY um neue Felder für PRISATRA.
    /// </summary>
    public class DatabaseUpdate136 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DatabaseUpdate136"/>-Klasse.
        /// </summary>
        public DatabaseUpdate136() : base(136) { }

        /// <summary>
        /// Führt die eigentlichen Datenbankänderungen aus.
        /// </summary>
        /// <param name="connection">MySQL-Datenbankverbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle STREET");
            // These columns use the constructor with named arguments; only id is marked as key
            // column and auto-increment.
            List<ColumnSchema> columns = new List<ColumnSchema>();

            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, isKeyColumn: true, autoIncrement: true, defaultValue: null));
            columns.Add(new ColumnSchema("code", MySql.Data.MySqlClient.MySqlDbType.VarChar, isKeyColumn: false, autoIncrement: false, defaultValue: ""));
            columns.Add(new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, isKeyColumn: false, autoIncrement: false, defaultValue: ""));

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "street", columns, "id", Engine.InnoDB);

            // Later code that drops these unique indexes must use the constraint names exactly as
            // written here.
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "street", "code", "UNIQE_street_code");
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "street", "name", "UNIQE_street_name");

            OnMessageAnnounced("Passe Tabellen und Spalten für PRISATRA online an");
            // Each new community column is added in the database of the open connection;
            // inhabitants and default_inhabitants_per_address default to "0", tariff to an empty
            // string.
            MySqlSchema.AddColumn(connection, connection.Database, "community", "tariff", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "", null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "inhabitants", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "community", "default_inhabitants_per_address", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            // fraction_id is added before its foreign key, which needs the column in place; that
            // key cascades on both actions.
            MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "fraction_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, null, null);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "fraction_id", "fraction", "id", "FK_weighing_event_fraction_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);
            // The rename is conditional: a weighing_event created by update 135 as shown already
            // has weight_tare, so the check is false and nothing changes; only a table that still
            // holds weight_tara is renamed.
            if (MySqlSchema.ExistsColumn(connection, "weighing_event", "weight_tara"))
            {
                //Rechtschreibfehler wird bereinigt
                MySqlSchema.Rename(connection, "weighing_event", "weight_tara", "weight_tare", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");
            }
            // This rename is unconditional and needs weight_corrected to exist, as update 135
            // creates it; the column stays Double with default "0".
            MySqlSchema.Rename(connection, "weighing_event", "weight_corrected", "weight_net_corrected", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");

            // tariff_id points at collection_tariff.id and pairs Cascade with SetNull, so the
            // column must be able to hold NULL.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "tariff_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collectionvat", "tariff_id", "collection_tariff", "id", "FK_bin_tariff_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "default_fill_level", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            // This two-argument Rename renames the table itself; the AddColumn below already uses
            // the new name, so the two calls cannot swap order, and updates 138 and 139 also rely
            // on collection_event.
            MySqlSchema.Rename(connection, "collectionevent", "collection_event");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "fill_level", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

        }
    }
}
