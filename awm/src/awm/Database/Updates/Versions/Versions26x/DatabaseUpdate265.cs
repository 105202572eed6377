using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Release 2.26.5
    /// </summary>
    public class DatabaseUpdate265 : DatabaseUpdate
    {
        #region Konstruktor

        /// <summary>
        /// Registers this update with version number 265.
        /// </summary>
        public DatabaseUpdate265()
            : base(265)
        {

        }

        #endregion Konstruktor

        /// <summary>
        /// Diese Funktion ist für die interne Verarbeitung vorgesehen und führt das Datenbank-Update aus.
        /// Der Code, der hier ausgeführt wird, sollte nur dann erfolgen, wenn die Tabellenstukturen sich geändert hat.
        /// </summary>
        /// <param name="connection">Sie können diese Datenverbindung nutzen, um ein Statement auszuführen.</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {


            #region Spalte owner_name hinzufügen

            OnMessageAnnounced("Füge Spalte owner_name zur Tabelle bin_change_management hinzu");

            // Adds a nullable text column with no default, so existing rows hold NULL.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "bin_change_management",
                "owner_name",
                MySql.Data.MySqlClient.MySqlDbType.Text,
                false, false, false, false,
                null, "AFTER chipnumber");

            #endregion


        }
    }
}
