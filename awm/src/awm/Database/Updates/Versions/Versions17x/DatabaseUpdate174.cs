/*
 * Schema step 174 drops the kind column from complaint and then adds an Int32 kind column with
 * default "0" to complaint_type; values stored in complaint.kind are not copied over.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    public class DatabaseUpdate174 : DatabaseUpdate
    {
        public DatabaseUpdate174()
            : base(174)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Entferne Spalte KIND für COMPLAINT");
            MySqlSchema.DropColumn(connection, "complaint", "kind");

            OnMessageAnnounced("Erstelle neue Spalte KIND für COMPLAINT_TYPE");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint_type", "kind", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
