using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.0 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate300 : DatabaseUpdate
    {
        #region Konstruktoren

        /// <summary>
        /// Passes 300 to the base class as the schema version this step brings the database to.
        /// </summary>
        public DatabaseUpdate300() : base(300)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            // #37220 Ändere den Namen der Spalte `external_number` zu `external_id`
            OnMessageAnnounced("Benenne Spalte „bulky_waste_order.external_number“ auf bulky_waste_order.external_id um.");
            // Renames the column and keeps its data; it is defined as VARCHAR and nullable.
            MySqlSchema.Rename(connection, "bulky_waste_order", "external_number", "external_id", MySqlDbType.VarChar, false,
                false, null);
            // #37220 Erstelle Spalte für die Positionen des Sperrmüllauftrags
            OnMessageAnnounced("Füge Spalte „bulky_waste_order_item.external_id“ hinzu.");
            // The new column on the order items has the same name as the renamed order column.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order_item", "external_id", MySqlDbType.VarChar, false, false,
                false, false, null);
        }

        #endregion
    }
}
