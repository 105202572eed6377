/*
 * Schema update 138 adds a bin_type lookup table referenced from collectionvat.type_id and links
 * collection_event to tour. It then replaces collection_event.position with latitude and
 * longitude. The conversion runs in two passes with separate commands: the first collects each
 * row's id and decoded LatLon into a list of the nested CollectionEvent class, and the second runs
 * one parameterized UPDATE per entry. position is dropped only after both passes, as update 137
 * does for vehicle_history.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
    /// <summary>
    /// Anpassungen an Datenbank bezüglich der Entleermethode für TP-Versuch
    /// </summary>
    public class DatabaseUpdate138 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DatabaseUpdate138"/>-Klasse.
        /// </summary>
        public DatabaseUpdate138() : base(138) { }

        /// <summary>
        /// Führt die eigentlichen Datenbankänderungen aus.
        /// </summary>
        /// <param name="connection">MySQL-Datenbankverbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            //Tabelle BIN_TYPE erstellen
            OnMessageAnnounced("Erstelle Tabelle BIN_TYPE");
            List<ColumnSchema> columns = new List<ColumnSchema>();

            // bin_type has only an id and a name; the unique index below allows each name only
            // once.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            columns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "bin_type", columns, "id", Engine.InnoDB);

            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "bin_type", "name", "UNIQUE_bin_type_name");

            OnMessageAnnounced("Füge Spalte TYPE_ID zur Tabelle COLLECTIONVAT hinzu");
            // type_id is added before the foreign key that points it at bin_type.id, which needs
            // the column in place.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "type_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collectionvat", "type_id", "bin_type", "id", "FK_collectionvat_type_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
            OnMessageAnnounced("Füge Spalte TOUR_ID zur Tabelle COLLECTION_EVENT hinzu");
            // The table carries this name since update 136; tour_id uses the same Cascade and
            // SetNull pair as weighing_event.tour_id.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "tour_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collection_event", "tour_id", "tour", "id", "FK_collection_event_tour_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Die Spalte POSITION in der Tabelle COLLECTION_EVENT wird auf LATITUDE und LONGITUDE umgestellt");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            
            // The list is filled completely and its reader disposed before the UPDATE command is
            // created, since the connection cannot run updates while the reader is open.
            List<CollectionEvent> collectionEvents = new List<CollectionEvent>();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id, position FROM collection_event";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Position is decoded from the stored unsigned 64-bit value while reading,
                        // so the second pass only copies Lat and Lon.
                        collectionEvents.Add(new CollectionEvent { Id = reader.GetInt("id"), Position = new Zennetia.SyraLor.LatLon(reader.GetULong("position")) });
                    }
                }
            }
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE collection_event SET latitude = ?latitude, longitude = ?longitude WHERE id = ?id";
                // These parameter names carry the ? prefix, matching the placeholders in the
                // UPDATE text.
                IDbDataParameter idIDbDataParameter = command.CreateParameter("?id", DbType.Int32, 0);
                IDbDataParameter longitude = command.CreateParameter("?longitude", DbType.Double, 0);
                IDbDataParameter latitude = command.CreateParameter("?latitude", DbType.Double, 0);
                command.Parameters.Add(idIDbDataParameter);
                command.Parameters.Add(longitude);
                command.Parameters.Add(latitude);
                for (int i = 0; i < collectionEvents.Count; i++)
                {
                    CollectionEvent collectionEvent = collectionEvents[i];
                    idIDbDataParameter.Value = collectionEvent.Id;
                    longitude.Value = collectionEvent.Position.Lon;
                    latitude.Value = collectionEvent.Position.Lat;
                    command.ExecuteNonQuery();
                    // This overload receives the current index and the total count rather than a
                    // percentage; with 200 rows it is called with i from 0 to 199.
                    OnProgressChanged(i, collectionEvents.Count, true);
                }
            }
            // An exception in the update loop leaves the method before this line, so position is
            // still present after a failed run.
            MySqlSchema.DropColumn(connection, "collection_event", "position");
        }

        /// <summary>
        /// Holds one row between the read pass and the write pass: Id is the collection_event key
        /// and Position the LatLon decoded from the old position value.
        /// </summary>
        private class CollectionEvent
        {
            public int Id { get; set; }
            public Zennetia.SyraLor.LatLon Position { get; set; }
        }
    }
}
