/*
 * Applies update level 191 through four MySqlSchema calls on the passed connection, each announced
 * through OnMessageAnnounced. tour_community_tariff.tariff_id is redefined with a NULL default,
 * and collectionpoint gains pickup_point_last_change.
 * collectionpoint_tour.pickup_point_description is renamed to pickup_info, and staff_planning
 * gains is_complete.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    /// <summary>
    /// Repräsentiert das Datenbank-Update für Version 1.9.1
    /// </summary>
    public class DatabaseUpdate191 : DatabaseUpdate
    {
        /// <summary>
        /// Erstellt ein neues Datenbank-Update für Version 1.9.1
        /// </summary>
        public DatabaseUpdate191()
            : base(191)
        {
        }

        /// <summary>
        /// Führt das Update aus
        /// </summary>
        /// <param name="connection">Der unter <see cref="DatabaseUpdate.UpdateDatabase"/> übergebene Verbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte tour_community_tariff.tariff_id wird NULLABLE");
            // Only the type and the named defaultValue are given, so every other Modify parameter
            // takes its declared default. The NULL default is passed as the text "NULL".
            MySqlSchema.Modify(connection, "tour_community_tariff", "tariff_id", MySqlDbType.Int32, defaultValue: "NULL");

            OnMessageAnnounced("Spalte PICKUP_POINT_MANUAL_LAST_CHANGE wird zur Tabelle COLLECTIONPOINT hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_last_change", MySqlDbType.DateTime, defaultValue: "NULL");

            OnMessageAnnounced("Spalte COLLECTIONPOINT_TOUR.PICKUP_POINT_DESCRIPTION wird umbenannt");
            // The rename keeps the column as Text with a NULL default, and only the named
            // defaultValue overrides Rename's other parameter defaults.
            MySqlSchema.Rename(connection, "collectionpoint_tour", "pickup_point_description", "pickup_info", MySqlDbType.Text, defaultValue: "NULL");

            OnMessageAnnounced("Neue Spalte STAFF_PLANNING.IS_COMPLETE");
            // is_complete is an integer with default "0". Here true is the fifth boolean argument,
            // where update 190's AddColumn calls pass false in that position.
            MySqlSchema.AddColumn(connection, connection.Database, "staff_planning", "is_complete", MySqlDbType.Int32, false, false, true, false, "0");
        }
    }
}
