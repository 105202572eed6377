/*
 * Step 254 adds change tracking to complaint: columns for the last changing user account, the last
 * change time and an original pickup date. It then fills the new user column from useraccount for
 * all existing rows.
 */
using zalnetec.awm.Database.Brokers;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using zalnetec.awm.Waste;
using System.Data;
using System;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate254 : DatabaseUpdate
    {
        public DatabaseUpdate254() : base(254) { }

        protected override void Execute(IDbConnection connection)
        {
            UpdateComplaints(connection);
        }


        private void UpdateComplaints(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Column zur Tabelle Complaints hinzu");

            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "last_change_useraccount", MySql.Data.MySqlClient.MySqlDbType.VarChar);
            // last_change is passed CURRENT_TIMESTAMP as its default value, unlike the other two
            // columns, which get no default.
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "original_pickup_date", MySql.Data.MySqlClient.MySqlDbType.DateTime);
            OnMessageAnnounced("LAST_CHANGE_USERACCOUNT COMPLAINT werden auf USERACCCOUNT gesetzt");
            using (var cmd = connection.CreateCommand())
            {
                // This must run after the AddColumn calls because the target column has to exist.
                // With no WHERE clause it overwrites every row, so each complaint starts with the
                // value of its own useraccount column.
                cmd.CommandText = $"UPDATE complaint SET last_change_useraccount = useraccount;";
                cmd.ExecuteNonQuery();
            }
        }

    }
}
