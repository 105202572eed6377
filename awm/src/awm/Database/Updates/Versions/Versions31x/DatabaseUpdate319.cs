/*
 * Adds an integer bin_depot_id column to bin_change_management after bin_type_id, then ties it to
 * bin_depot.id through the foreign key FK_bin_change_management_bin_depot_id.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.9 hervorbringt
    /// </summary>
    public class DatabaseUpdate319 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate319() : base(319)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte bin_change_management.bin_depot_id hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "bin_depot_id", MySqlDbType.Int32, false, false,
                false, false, null, "AFTER bin_type_id");
            // The key can be created only once the column above exists. The connection is cast to
            // MySqlConnection for this helper, so any other IDbConnection would throw here.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "bin_depot_id", "bin_depot", "id", "FK_bin_change_management_bin_depot_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
        }
        #endregion
    }
}
