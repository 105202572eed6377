/*
 * Adds the integer column is_important to bin_change_management with the default 0, so rows that
 * existed before this update read as 0.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Version 2.26.7
    /// </summary>
    public sealed class DatabaseUpdate267 : DatabaseUpdate
    {
        #region Konstruktor

        public DatabaseUpdate267()
            :base(267) { }

        #endregion Konstruktor

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte bin_change_management.is_important hinzu");

            // Unlike the owner_name column of update 265, this call passes no position clause.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "bin_change_management",
                "is_important",
                MySqlDbType.Int32,
                false, false, true, false,
                "0");
        }
    }
}
