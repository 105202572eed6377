using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    /// <summary>
    /// Update auf Version 2.25.0
    /// </summary>
    public class DatabaseUpdate250 : DatabaseUpdate
    {
        #region Konstruktor

        /// <summary>
        /// Registers this update with version number 250.
        /// </summary>
        public DatabaseUpdate250()
            : base(250)
        {

        }

        #endregion Konstruktor

        /// <summary>
        /// Diese Funktion ist für die interne Verarbeitung vorgesehen und führt das Datenbank-Update aus.
        /// Der Code, der hier ausgeführt wird, sollte nur dann erfolgen, wenn die Tabellenstukturen sich geändert hat.
        /// </summary>
        /// <param name="connection">Sie können diese Datenverbindung nutzen, um ein Statement auszuführen.</param>
        protected override void Execute(IDbConnection connection)
        {
            #region Tabelle "waypoint" anpassen

            OnMessageAnnounced("Lösche Spalte waypoint.id_driver_notification");

            // Dropping the column removes its data from every existing waypoint row.
            MySqlSchema.DropColumn(
                connection, "waypoint","id_driver_notification"
                );

            OnMessageAnnounced("Lösche Spalte waypoint.image_id");

            MySqlSchema.DropColumn(
                connection, "waypoint", "image_id"
                );

            #endregion
        }
    }
}
