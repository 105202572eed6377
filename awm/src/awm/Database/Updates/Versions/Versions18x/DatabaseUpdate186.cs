/*
 * Schema step 186 renames the street columns code and name to street_code and street_name and adds
 * city_code. It then replaces the old per-column unique keys with one unique key over street_code
 * and city_code together. Last, it adds scale_type to collection_event.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate186 : DatabaseUpdate
    {
        public DatabaseUpdate186()
            : base(186)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte CODE in Tabelle STREET wird umbenannt");
            MySqlSchema.Rename(connection, "street", "code", "street_code", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, "NULL");

            OnMessageAnnounced("Spalte NAME in Tabelle STREET wird in STREET_NAME umbenannt");
            MySqlSchema.Rename(connection, "street", "name", "street_name", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, "NULL");

            OnMessageAnnounced("Spalte CITY_CODE wird zur Tabelle STREET hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "street", "city_code", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "NULL");

            // The combined key uses the new column names, so it must come after both renames and
            // after city_code exists. The two drops pass key names exactly as written, and these
            // must match the names in the database. Because MySQL unique indexes accept repeated
            // NULLs, rows whose city_code is NULL do not collide with one another under the new
            // key.
            OnMessageAnnounced("Unique-Schlüssel werden angepasst");
            MySqlSchema.DropUniqueKey((MySql.Data.MySqlClient.MySqlConnection)connection, "street", "UNIQE_street_code");
            MySqlSchema.DropUniqueKey((MySql.Data.MySqlClient.MySqlConnection)connection, "street", "UNIQE_street_name");
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "street", new List<string>() { "street_code", "city_code" }, "UNIQUE_street_and_city_code");

            OnMessageAnnounced("Spalte für SCALE_TYPE wird in Tabelle COLLECTION_EVENT hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "scale_type", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL");
        }
    }
}
