/*
 * Gives employee is_deleted and is_active columns stored as Int32, with "0" and "1" as their final
 * AddColumn argument. It then makes employee.name unique and adds an Int32 color column to
 * collectionpoint_type, announcing each step before it runs.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate118 : DatabaseUpdate
    {

        public DatabaseUpdate118() : base(118)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte IS_DELETED zur Tabelle EMPLOYEE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "is_deleted", MySqlDbType.Int32, false, false, false, false, "0");
            OnMessageAnnounced("Füge Spalte IS_ACTIVE zur Tabelle EMPLOYEE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "is_active", MySqlDbType.Int32, false, false, false, false, "1");
            OnMessageAnnounced("Spalte NAME für Personal wird UNIQUE");
            // MySQL rejects this unique constraint if two existing employee rows already share a
            // name, and the exception ends Execute before the color column is added.
            MySqlSchema.AddUnique((MySqlConnection)connection, "employee", "name", "name_UNIQUE");
            OnMessageAnnounced("Füge Spalte COLOR zur Tabelle COLLECTIONPOINT_TYPE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_type", "color", MySqlDbType.Int32, false, false, false, false, "-16711936");
        }


    }
}
