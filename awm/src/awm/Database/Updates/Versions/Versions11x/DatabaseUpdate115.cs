/*
 * Update 115 adds one text column, tariff, to the employee table, passing an empty string as the
 * last AddColumn argument where the numeric columns in this folder pass "0".
 */
using Zalnetec.Library.Database.Updates;
using System.Data;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate115 : DatabaseUpdate
    {
        public DatabaseUpdate115() : base(115) 
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte TARIFF zur Tabelle EMPLOYEE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "tariff", MySqlDbType.Text, false, false, false, false, "");
        }
    }
}
