using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.1 hervorbringt
    /// </summary>
    public class DatabaseUpdate301 : DatabaseUpdate
    {
        #region Konstruktoren

        /// <summary>
        /// Passes 301 to the base class as the schema version this step brings the database to.
        /// </summary>
        public DatabaseUpdate301() : base(301)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            // #37574 Lösche die Spalte `reason` der Tabelle `bin_movement`
            OnMessageAnnounced("Lösche die Spalte „bin_movement.reason“ ersatzlos.");
            // The column and its data are removed with nothing to replace them.
            MySqlSchema.DropColumn(connection, "bin_movement", "reason");
        }

        #endregion
    }
}
