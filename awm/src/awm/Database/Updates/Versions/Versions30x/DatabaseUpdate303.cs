/*
 * Removes the swap_chipnumber column from bin_change_management without copying its values
 * anywhere, so any data it held is gone once Execute runs; the base class receives 303 as this
 * update's version number.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.3 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate303 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate303() : base(303)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            //  #36406 Entferne Spalte bin_chang_management.swap_chipnumber
            OnMessageAnnounced("Entferne Spalte bin_change_management.swap_chipnumber");
            MySqlSchema.DropColumn(connection, "bin_change_management", "swap_chipnumber");
        }

        #endregion
    }
}
