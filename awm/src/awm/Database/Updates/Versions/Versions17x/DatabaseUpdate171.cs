/*
 * Schema step 171 adds six columns across complaint, fraction, bulky_waste_order and
 * employee_history, each after its own progress message. The last argument of every AddColumn call
 * is the default value, given as text: an empty string for the VarChar and Text columns and "0"
 * for the numeric ones.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    public class DatabaseUpdate171 : DatabaseUpdate
    {
        public DatabaseUpdate171()
            : base(171)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte USERACCOUNT zur Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "useraccount", MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte BRANCHES zur Tabelle FRACTION hinzu");
            // branches and branches_2 are the only calls in this step whose first flag after the
            // type is true; both are Int64 with default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "branches", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte BRANCHES_2 zur Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "branches_2", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte CUSTOMER zur Tabelle BULKY_WASTE_ORDER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "customer", MySqlDbType.Text, false, false, false, false, "");

            OnMessageAnnounced("FÜge Spalte ADDITIONAL_WORKTIME_DURATION zur Tabelle EMPLOYEE_HISTORY_RECORD hinzu");
            // The table that is changed is employee_history, as given in the call; the message
            // text is only shown to the user.
            MySqlSchema.AddColumn(connection, connection.Database, "employee_history", "additional_worktime_duration", MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("FÜge Spalte ADDITIONAL_WORKTIME_COMMENT zur Tabelle EMPLOYEE_HISTORY_RECORD hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "employee_history", "additional_worktime_comment", MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
