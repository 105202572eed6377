/*
 * Schema update 260 multiplies every status value in bin_change_management by ten with a raw SQL
 * statement. It then adds the last_change column to that table and the send_email and email_sent
 * columns to bulky_waste_order. Each step is announced through OnMessageAnnounced before it runs,
 * so if a step throws, the last message shows which one was in progress.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;


namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    public class DatabaseUpdate260 : DatabaseUpdate
    {
        public DatabaseUpdate260() : base(260)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Passe Werte in bin_change_management.status an.");
            UpdateBinChangeManagementStatus(connection);

            this.OnMessageAnnounced("Füge Spalte zu bin_change_management hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "last_change", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP", null);

            this.OnMessageAnnounced("Füge Spalten in bulky_waste_order hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "send_email", MySqlDbType.Int32, false, false, true, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "email_sent", MySqlDbType.DateTime, false, false, false, false, "NULL", null);

        }

        private void UpdateBinChangeManagementStatus(IDbConnection connection)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // There is no WHERE clause, so every row is scaled: a status of 3 becomes 30 and
                // NULL stays NULL. A second run would turn 30 into 300.
                cmd.CommandText = "UPDATE bin_change_management SET status = status * 10;";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
