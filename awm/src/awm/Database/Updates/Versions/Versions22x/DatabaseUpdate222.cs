/*
 * Schema update 222 creates two new tables, photos and tour_location, and adds an external_id text
 * column to branch. Each table is described as a list of ColumnSchema entries and handed to
 * CreateTable together with the name of its id column. The branch column is added between the two
 * tables and depends on neither of them.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    public class DatabaseUpdate222 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate222() : base(222)
        { }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle PHOTOS für Bilder");

            List<ColumnSchema> colsPhoto = new List<ColumnSchema>();
            // As in the other tables here, id is built with both flags set and is then named as
            // the key column in CreateTable.
            colsPhoto.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            colsPhoto.Add(new ColumnSchema("file_path", MySql.Data.MySqlClient.MySqlDbType.Text,true, false));
            colsPhoto.Add(new ColumnSchema("type", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            // type and id_reference carry no foreign key, so the database does not check that
            // id_reference matches any row.
            colsPhoto.Add(new ColumnSchema("id_reference", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "photos", colsPhoto, "id");


            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle BRANCH hinzu");
            // Here both the default and the final argument are passed as C# null, while other
            // added columns in these updates pass the text "NULL".
            MySqlSchema.AddColumn(connection, connection.Database, "branch", "external_id", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, null, null);

            OnMessageAnnounced("Erstelle Tabelle TOUR_LOCATION");
            // create node tour_location            
            List<ColumnSchema> colsTourLocation = new List<ColumnSchema>();
            colsTourLocation.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            // The fifth ColumnSchema argument supplies a default: an empty string for name,
            // CURRENT_TIMESTAMP() for last_change, and 0 for the three flag columns further down.
            colsTourLocation.Add(new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.Text, true, false, ""));
            colsTourLocation.Add(new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP()"));
            colsTourLocation.Add(new ColumnSchema("street", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsTourLocation.Add(new ColumnSchema("housenumber", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsTourLocation.Add(new ColumnSchema("zipcode", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsTourLocation.Add(new ColumnSchema("city", MySql.Data.MySqlClient.MySqlDbType.Text, false, false));
            colsTourLocation.Add(new ColumnSchema("country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false));            
            // Coordinates are stored as two separate double columns, while region below is kept as
            // a binary blob.
            colsTourLocation.Add(new ColumnSchema("longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false));
            colsTourLocation.Add(new ColumnSchema("latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false));
            colsTourLocation.Add(new ColumnSchema("is_pause", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, 0));
            colsTourLocation.Add(new ColumnSchema("is_codriver_dropoff", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, 0));
            colsTourLocation.Add(new ColumnSchema("released", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, 0));
            colsTourLocation.Add(new ColumnSchema("region", MySql.Data.MySqlClient.MySqlDbType.Blob, false, false));

            // id is named as the key column, and no foreign keys are set on this table.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "tour_location", colsTourLocation, "id");
        }
    }
}
