/*
 * Schema update 248 extends complaint with four columns and with keys to waste_contractor and bin.
 * It creates community_fraction_waste_contractor with keys to community, fraction and
 * waste_contractor. It also reshapes collectionpoint_tour, bin_type, bin, collection_service and
 * bulky_waste_tour. Unlike the other steps, the bin material values are rewritten with plain SQL
 * through a command created on the same connection. Columns are added before any key that uses
 * them, and tables are created before any key on them.
 */
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate248 : DatabaseUpdate
    {
        public DatabaseUpdate248()
            : base(248)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalten zur Tabelle COMPLAINT hinzu");
            // These AddColumn calls take the IDbConnection without a cast, while the AddForeignKey
            // calls below cast it to MySqlConnection; each key's column must be added before its
            // key.
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "phone_number", MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "waste_contractor_id", MySqlDbType.Int32, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "bin_id", MySqlDbType.Int32, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "feedback", MySqlDbType.Text, false, false, false, false, null, null);
            // Both complaint keys pass NoAction and then Cascade as their two actions, whereas the
            // keys on the new table below pass none.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "waste_contractor_id", "waste_contractor", "id", "FK_complaint_waste_contractor", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "bin_id", "bin", "id", "FK_complaint_bin", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            this.OnMessageAnnounced("Erstelle neue Tabelle COMMUNITY_FRACTION_WASTE_CONTRACTOR");
            var columns = new List<ColumnSchema>();
            // id is flagged as the key column here and is also named as the key in CreateTable;
            // valid_from defaults to CURRENT_TIMESTAMP, and valid_until has no default.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            columns.Add(new ColumnSchema("community_id", MySqlDbType.Int32, true, false, false));
            columns.Add(new ColumnSchema("fraction_id", MySqlDbType.Int32, true, false, false));
            columns.Add(new ColumnSchema("waste_contractor_id", MySqlDbType.Int32, true, false, false));
            columns.Add(new ColumnSchema("valid_from", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP"));
            columns.Add(new ColumnSchema("valid_until", MySqlDbType.DateTime, false, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "community_fraction_waste_contractor", columns, "id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_fraction_waste_contractor", "community_id", "community", "id", "FK_community_fraction_waste_contractor_community");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_fraction_waste_contractor", "fraction_id", "fraction", "id", "FK_community_fraction_waste_contractor_fraction");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_fraction_waste_contractor", "waste_contractor_id", "waste_contractor", "id", "FK_community_fraction_waste_contractor_waste_contractor");

            this.OnMessageAnnounced("Überarbeitung der Tabelle COLLECTIONPOINT_TOUR");
            // The two link columns are renamed to the _id form and angle is dropped. A validity
            // range is added: valid_from defaults to CURRENT_TIMESTAMP and valid_until to the text
            // NULL.
            MySqlSchema.Rename(connection, "collectionpoint_tour", "id_collectionpoint", "collectionpoint_id", MySqlDbType.Int32, true, false, null);
            MySqlSchema.Rename(connection, "collectionpoint_tour", "id_tour", "tour_id", MySqlDbType.Int32, true, false, null);
            MySqlSchema.DropColumn(connection, "collectionpoint_tour", "angle");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "valid_from", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP",null);
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "valid_until", MySqlDbType.DateTime, false, false, false, false, "NULL", null);

            this.OnMessageAnnounced("Überarbeitung der Tabelle BIN_TYPE");
            // The three new bin_type integer columns default to 0, so rows that already exist get
            // 0 without a separate data step.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "material", MySqlDbType.Int32, false, false,true,false,"0",null);
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "construction_type", MySqlDbType.Int32, false, false, true,false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "collectiontime", MySqlDbType.Int32, false, false, true, false, "0", null);

            this.OnMessageAnnounced("Überarbeitung der Tabelle BIN");
            // Three columns of bin are dropped before its two id_ columns are renamed to the _id
            // form; none of these five steps depends on another.
            MySqlSchema.DropColumn(connection, "bin", "space");
            MySqlSchema.DropColumn(connection, "bin", "weekdays");
            MySqlSchema.DropColumn(connection, "bin", "week_parity");
            MySqlSchema.Rename(connection, "bin", "id_fraction", "fraction_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.Rename(connection, "bin", "id_service", "service_id", MySqlDbType.Int32, false, false, null);
            // The two UPDATEs must run in this order. Rewriting material 1 to 2 first means the
            // rows then changed from 0 to 1 are not touched again. Reversed, a row holding 0 would
            // become 1 and then 2 within the same update.
            using (var command = connection.CreateCommand())
            {
                //Plastik -> Hausmüll
                command.CommandText = "UPDATE bin SET material = 2 WHERE material = 1 and id > 0;";
                command.ExecuteNonQuery();
                //Glas, Papier, Pappe, Metall -> Wertstoff
                command.CommandText = "UPDATE bin set material = 1 WHERE material = 0 and id > 0;";
                command.ExecuteNonQuery();
            }

            this.OnMessageAnnounced("Überarbeitung der Tabelle COLLECTION_SERVICE");
            // servicetime defaults to 0 like the bin_type columns, while the two Double columns of
            // bulky_waste_tour below default to the text NULL instead.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_service", "servicetime", MySqlDbType.Int32, false, false,true,false,"0",null);

            this.OnMessageAnnounced("Neue Spalten für BULKY_WASTE_TOUR");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_tour", "calculated_distance", MySqlDbType.Double, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_tour", "calculated_duration", MySqlDbType.Double, false, false, false, false, "NULL", null);
        }
    }
}
