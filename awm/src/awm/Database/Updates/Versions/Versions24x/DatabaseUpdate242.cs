/*
 * Adds a single DateTime column, activation_date, to collectionvat. It passes the text "NULL" and
 * a MySQL AFTER clause that places the column directly after CREATED, which must therefore already
 * exist.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate242 : DatabaseUpdate
    {
        public DatabaseUpdate242() : base(242)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ACTIVATION_DATE zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "activation_date", MySqlDbType.DateTime, false, false, false, false, "NULL", " AFTER CREATED");
        }
    }
}
