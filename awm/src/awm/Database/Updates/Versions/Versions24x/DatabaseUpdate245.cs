/*
 * Changes fraction.external_id to TEXT through MySqlSchema.Modify, passing only the new type with
 * no length or other column options.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate245 : DatabaseUpdate
    {
        public DatabaseUpdate245() : base(245)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Ändere Spalte external_id von varchar zu text");
            MySqlSchema.Modify(connection, "fraction", "external_id", MySqlDbType.Text);
        }
    }
}
