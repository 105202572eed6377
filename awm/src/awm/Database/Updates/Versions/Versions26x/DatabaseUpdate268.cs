/*
 * Widens branch_access_region.region to LONGTEXT, which holds up to 4 GB of text. The column
 * allows NULL and has no default.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Release 2.26.8
    /// </summary>
    public sealed class DatabaseUpdate268 : DatabaseUpdate
    {
        #region Konstruktor

        public DatabaseUpdate268()
            :base(268)
        {
        }

        #endregion Konstruktor

        protected override void Execute(System.Data.IDbConnection connection)
        {

            OnMessageAnnounced("Ändere Datentyp von branch_access_region.region zu LONGTEXT");

            // With allowNull set to true, rows without a region remain valid after the change.
            MySqlSchema.Modify(
                connection,
                "branch_access_region",
                "region",
                MySqlDbType.LongText,
                allowNull: true, 
                defaultValue: null);
        }
    }
}
