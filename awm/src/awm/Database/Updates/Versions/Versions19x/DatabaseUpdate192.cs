/*
 * Applies update level 192: vehicle gains year_of_construction as an integer and
 * first_registration as a date-time. Two collectionvat columns are then renamed,
 * id_collectionvatdepot to current_depot_id and id_collectionpoint to current_collectionpoint_id,
 * both kept as Int32. Each step is announced through OnMessageAnnounced before its MySqlSchema
 * call on the passed connection.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    /// <summary>
    /// Repräsentiert das automatische Datenupdate für Version 1.9.2
    /// </summary>
    public class DatabaseUpdate192 : DatabaseUpdate
    {
        /// <summary>
        /// Erstellt ein neues Datenbank-Update für Version 1.9.2
        /// </summary>
        public DatabaseUpdate192()
                : base(192)
        {
        }

        /// <summary>
        /// Führt das Update aus
        /// </summary>
        /// <param name="connection">Der unter <see cref="DatabaseUpdate.UpdateDatabase"/> übergebene Verbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte VEHICLE.YEAR_OF_CONSTRUCTION");
            // The named arguments set only table, column name and type. Nullability, flags and the
            // default therefore come from AddColumn's parameter defaults.
            MySqlSchema.AddColumn(connection, connection.Database, table: "vehicle", columnName: "year_of_construction", columnType: MySqlDbType.Int32);

            OnMessageAnnounced("Neue Spalte VEHICLE.FIRST_REGISTRATION");
            MySqlSchema.AddColumn(connection, connection.Database, table: "vehicle", columnName: "first_registration", columnType: MySqlDbType.DateTime);

            OnMessageAnnounced("Spalte umbenennen COLLECTIONVAT.ID__COLLECTIONVATDEPOT");
            // After these renames, queries on collectionvat that still use id_collectionvatdepot
            // or id_collectionpoint fail. The new names take the current_ prefix.
            MySqlSchema.Rename(connection, "collectionvat", "id_collectionvatdepot", "current_depot_id", MySqlDbType.Int32);

            OnMessageAnnounced("Spalte umbenennen COLLECTIONVAT.ID__COLLECTIONPOINT");
            MySqlSchema.Rename(connection, "collectionvat", "id_collectionpoint", "current_collectionpoint_id", MySqlDbType.Int32);
        }
    }
}
