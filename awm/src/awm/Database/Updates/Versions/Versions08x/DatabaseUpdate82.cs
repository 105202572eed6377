using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate82 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate82() : base(82)
        {
        }

        /// <summary>
        /// Only renames when the misspelled column exists, so a database that already has
        /// alternative_weight is left untouched and the step can run again.
        /// </summary>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            //In 0.8.00 ist eine Spalte mit falschem Namen angelegt worden.
            //Der Name wird korrigiert, wenn die falsche Spalte vorhanden ist
            if (MySqlSchema.ExistsColumn(connection, "collectionvat", "alternativeweight"))
            {
                // The rename keeps the Double type with default 0, so existing weights survive
                // under the new name.
                MySqlSchema.Rename(connection, "collectionvat", "alternativeweight", "alternative_weight", MySqlDbType.Double, false, false, "0");
            }
        }
    }
}
