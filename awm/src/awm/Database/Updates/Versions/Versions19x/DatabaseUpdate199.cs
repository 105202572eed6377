/*
 * Renames the table holidays to holiday and adds an id_tour column to collection_exception, with a
 * foreign key to tour.id.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    public class DatabaseUpdate199 : DatabaseUpdate
    {
        public DatabaseUpdate199() : base(199)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle holidays auf holiday umbenennen");
            // After this rename, any query that still uses holidays fails. This two-argument
            // Rename acts on a table, unlike the column Rename called in DatabaseUpdate196.
            MySqlSchema.Rename(connection, "holidays", "holiday");
            OnMessageAnnounced("Neue Spalte COLLECTION_EXCEPTION.ID_TOUR");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "id_tour", MySqlDbType.Int32);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "collection_exception", "id_tour", "tour", "id", "FK_collection_exception_tour_id");
        }
    }
}
