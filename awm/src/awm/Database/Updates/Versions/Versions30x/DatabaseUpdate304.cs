/*
 * Renames the driver_notification_list table to text_block and then gives the renamed table a new
 * VarChar column, group_name.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.4 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate304 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate304() : base(304)
        {
            
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
           // #33624 Neu: Bausteine
           OnMessageAnnounced("Tabelle driver_notification_list umbenennen zu text_block");
           MySqlSchema.Rename(connection, "driver_notification_list", "text_block");
           OnMessageAnnounced("Neue Spalte text_block.group_name");
           // This call targets the new table name, so it depends on the rename above having
           // already run; reversing the two steps would address a table that does not exist yet.
           MySqlSchema.AddColumn(connection, connection.Database, "text_block", "group_name", MySqlDbType.VarChar, false,
               false, false, false, null);
        }

        #endregion
    }
}
