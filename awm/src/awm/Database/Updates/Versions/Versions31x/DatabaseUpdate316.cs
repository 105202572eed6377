/*
 * Adds three columns to bin_change_management, each placed after the existing column named in its
 * AFTER clause, then links the new tariff_id to collection_tariff.id with a foreign key.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.6 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate316 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate316() : base(316)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte bin_change_management.serial_number hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "serial_number", MySqlDbType.Int32, true, false,
                false, false, null, "AFTER collections_per_year");

            OnMessageAnnounced("Neue Spalte bin_change_management.bsi_divergent_start hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "bsi_divergent_start", MySqlDbType.DateTime, false, false,
                false, false, null, "AFTER zone");

            OnMessageAnnounced("Neue Spalte bin_change_management.tariff_id hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "tariff_id", MySqlDbType.Int32, false, false,
                false, false, null, "AFTER chipnumber");
            // The key is added after tariff_id exists, since a foreign key needs its column. The
            // two actions, NoAction then Cascade, are passed in the order AddForeignKey expects,
            // and the connection must be a MySqlConnection or the cast throws.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "tariff_id", "collection_tariff", "id", "FK_bin_change_management_tariff_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
        }

        #endregion
    }
}
