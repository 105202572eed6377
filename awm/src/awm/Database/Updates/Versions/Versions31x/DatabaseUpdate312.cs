/*
 * Reworks the `order` table in three announced steps: preferred_date is modified and placeholder
 * dates are cleared, the old comment column is renamed to driver_feedback, and a new Text comment
 * column is added after description.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    public sealed class DatabaseUpdate312 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate312()
            : base(312)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte order.preferred_date wird nullable");
            // The backticks are needed because order is a reserved word in MySQL.
            MySqlSchema.Modify(connection, "`order`", "preferred_date", MySqlDbType.DateTime, false);
            // The NULL-writing update comes after the Modify call, because rows can only be set to
            // NULL once the column accepts it.
            SetDefaultPreferredDateToNull(connection);

            OnMessageAnnounced("Spalte order.comment wird zu order.driver_feedback umbenannt");
            // The rename must come before the AddColumn below; otherwise the new comment column
            // would clash with the existing one.
            MySqlSchema.Rename(connection, "`order`", "comment", "driver_feedback", MySqlDbType.VarChar, false, false);

            OnMessageAnnounced("Neue Spalte order.comment hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "`order`", "comment", MySqlDbType.Text, false, false, false, false, null, "AFTER description");
        }

        private void SetDefaultPreferredDateToNull(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // Any date at or before the epoch counts as unset. For example, a row dated
                // 1969-12-31 or exactly 1970-01-01 00:00:00 becomes NULL, while one dated
                // 1970-01-02 is kept.
                command.CommandText = "UPDATE `order` SET preferred_date = NULL WHERE preferred_date <= '1970-01-01 00:00:00' AND id > 0;";
                command.ExecuteNonQuery();
            }
        }
    }
}
