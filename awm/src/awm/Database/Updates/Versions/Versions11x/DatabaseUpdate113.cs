/*
 * Update 113 adds one integer column, is_bag_collection, to collectionpoint, passing "0" as the
 * final AddColumn argument, as the other integer flag columns in this folder do.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate113 : DatabaseUpdate
    {
        public DatabaseUpdate113() : base(113)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte IS_BAG_COLLECTION zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "is_bag_collection", MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
