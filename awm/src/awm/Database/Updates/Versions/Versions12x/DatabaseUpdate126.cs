/*
 * Creates collection_service, inserts four service names and turns the integer column
 * collectionpoint.service into a foreign key to that table. The inserts run before the +1 shift,
 * and the column is renamed to id_service before the key is added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate126 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate126() : base(126)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle COLLECTION_SERVICE");

            var service = new List<ColumnSchema>();
            service.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            service.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            service.Add(new ColumnSchema("description", MySqlDbType.Text, false, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "collection_service", service, "id", Engine.MyISAM);

            OnMessageAnnounced("Korrigere Collection-Service Werte");
            // Inserted in list order into the empty new table. After the +1 shift below, an old
            // service value 0 refers to id 1, which is "Normal" if ids are handed out from 1 in
            // insert order.
            var additionalServices = new List<string>() { "Normal", "Bereitstellung", "Teilservice", "Vollservice" };
            using (var command = connection.CreateCommand())
            {
                // Services einfügen
                foreach (var s in additionalServices)
                {
                    // The same command object is reused; only its text changes for each insert.
                    command.CommandText = $"INSERT INTO collection_service (name) VALUES ('{s}');";
                    command.ExecuteNonQuery();
                }
                // Service in collectionpoint anpassen
                command.CommandText = "UPDATE collectionpoint SET service = service + 1;";
                command.ExecuteNonQuery();
            }

            OnMessageAnnounced("Benenne Spalte SERVICE in ID_SERVICE um");
            // The rename follows the shift, so the foreign key added next is checked against the
            // shifted values.
            MySqlSchema.Rename(connection, "collectionpoint", "service", "id_service", MySqlDbType.Int32, false, false, "NULL");

            OnMessageAnnounced("Füge Fremdschlüssel auf Tabelle COLLECTION_SERVICE hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint", "id_service", "collection_service", "id", "FK_collectionpoint_collection_service", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
        }
    }
}
