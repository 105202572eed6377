/*
 * Schema update 105 adds two Double values to cluster and a radius and region text to
 * collectionpoint. It also inserts a vatvolumes row into the system table. Unlike the other
 * updates, no step here announces a message.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate105 : DatabaseUpdate
    {
        public DatabaseUpdate105() : base(105)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "minimum_connection_length", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "dump_zone", MySqlDbType.Double, false, false, false, false, "0");

            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "radius", MySqlDbType.Double, false, false, false, false, "0");
            // region uses the short AddColumn overload, with no flags or trailing string.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "region", MySqlDbType.Text);

            // Add default VAT volumes
            MySqlQueryHelper.Execute("INSERT INTO system VALUES ('vatvolumes', '');", connection);
            // The type change runs after the insert. The INSERT has no column list, so it succeeds
            // only while system has exactly two columns.
            MySqlSchema.Modify(connection, "system", "value", MySqlDbType.Text, false, "");
        }
    }
}
