using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate207 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate207() : base(207)
        {
        }

        /// <summary>
        /// Three steps: new cluster coordinates, a longer housenumber, and seed movements for bins.
        /// </summary>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Neue Spalten zu Cluster hinzufügen
            OnMessageAnnounced("Füge Spalte OPTIMIZATION_BEGIN_LATITUDE und OPTIMIZATION_BEGIN_LONGITUDE zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "optimization_begin_latitude", MySqlDbType.Double, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "optimization_begin_longitude", MySqlDbType.Double, false, false, false, false, "NULL");

            //Spaltenlänge Housenumber von Collectionpoints auf 255 Zeichen erhöhen, da sehr lange Hausnummern existieren können
            OnMessageAnnounced("Collectionpoint.Housenumber wird auf 255 Zeichen verlängert");
            // Renaming to the same name redefines the column in place as VarChar; it is used here
            // to change the type and length.
            MySqlSchema.Rename(connection, "collectionpoint", "housenumber", "housenumber", MySqlDbType.VarChar, false, false, "NULL");

            //Für alle Behälter, die nie einen Platz gewechselt haben aber einen aktuellen Platz besitzen ein einmaliges Movement anlegen, damit die Schlüssel Id_new_bin und id_old_bin nicht null sind
            OnMessageAnnounced("Initiale Movements für Behälter anlegen");
            using (System.Data.IDbCommand cmd = connection.CreateCommand())
            {
                // The LEFT JOIN with move.id is null keeps only bins with no vat_movement row yet.
                // A rerun therefore inserts nothing for bins already seeded. id_movement is
                // written as 0, the movement is dated at bin.created, and it records no old
                // collection point.
                cmd.CommandText = "INSERT INTO vat_movement (id_movement, id_collectionvat, movement_date, reason, id_old_collectionpoint, id_new_collectionpoint, id_old_collectionvatdepot, id_new_collectionvatdepot) " +
                                "SELECT 0, bin.id, bin.created, 'Initiale Generierung', NULL, bin.current_collectionpoint_id, NULL, NULL " +
                                "FROM collectionvat AS bin " +
                                "LEFT JOIN vat_movement as move ON move.id_collectionvat = bin.id " +
                                "WHERE move.id is null AND bin.current_collectionpoint_id is not null";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
