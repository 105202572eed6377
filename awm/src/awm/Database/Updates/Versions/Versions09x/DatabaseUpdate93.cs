/*
 * Changes collectionvat.servicetime to a Double column as schema step 93, using a single
 * MySqlSchema.Modify call, so that the column can hold fractional service times.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate93 : DatabaseUpdate
    {
        public DatabaseUpdate93() : base(93)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte ServiceTime in Tabelle collectionvat wird von INT auf DOUBLE umgestellt");
            MySqlSchema.Modify(connection, "collectionvat", "servicetime", MySql.Data.MySqlClient.MySqlDbType.Double, false, "0");
        }
    }
}
