/*
 * Adds lookup indexes on the bin table's chip-number pair and an index on a collection date for
 * collection events, all in one Execute pass. The two bin indexes cover the same columns in
 * opposite order. The collection_event index is built on a generated column that the raw ALTER
 * statement creates first, so these steps must keep their order.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.2 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate302 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate302() : base(302)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            // #37592 Erstelle Index für chipnumber und chipnumber_alternative in bin
            OnMessageAnnounced("Erzeuge Indizes auf „bin“-Tabelle für Chipnummern-Kreuzvergleich");
            // Both orders are created because a composite index serves lookups only through its
            // leading column, so a search on either chip number alone can use one of them.
            MySqlSchema.AddIndex((MySqlConnection)connection, "bin", "INDEX_bin_chipnumber_chipnumber_alternative", IndexType.Index, false, "chipnumber", "chipnumber_alternative");
            MySqlSchema.AddIndex((MySqlConnection)connection, "bin", "INDEX_bin_chipnumber_alternative_chipnumber", IndexType.Index, false, "chipnumber_alternative", "chipnumber");

            //#37655 Erstelle virtuelle Spalte date und Index belt_checks
            OnMessageAnnounced("Erzeuge virtuelle Spalte „collection_event.date“");
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "ALTER TABLE collection_event ADD date DATE GENERATED ALWAYS AS (DATE(time)) VIRTUAL AFTER id";
                command.ExecuteNonQuery();
            }
            MySqlSchema.AddIndex((MySqlConnection)connection, "collection_event", "INDEX_collection_event_date_id_vehicle", IndexType.Index, false, "date", "id_vehicle");
        }

        #endregion
    }
}
