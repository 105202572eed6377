using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Data;
using zalnetec.awm.Database.Management;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    /// <summary>
    /// Schema step 175. It adds a driving licence flag to employee.
    /// </summary>
    public class DatabaseUpdate175 : DatabaseUpdate
    {
        public DatabaseUpdate175()
            : base(175)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte HAS_DRIVING_LICENSE wird zu EMPLOYEE hinzugefügt");
            // The column name comes from PrisatraColumn, so the application and this step use the same
            // name.
            MySqlSchema.AddColumn(connection, connection.Database, "employee", PrisatraColumn.HAS_DRIVING_LICENSE, MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
