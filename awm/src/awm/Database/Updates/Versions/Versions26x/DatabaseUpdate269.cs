/*
 * Creates bin_snapshot, which stores a bin_id and a fraction_id from a valid_from time on. It
 * links the table to bin and fraction, indexes it by bin and time, and then fills it with one row
 * per existing bin. The foreign keys are added before the fill, so every inserted bin_id and
 * fraction_id is checked against the referenced tables.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Update auf Version 2.26.9
    /// </summary>
    public sealed class DatabaseUpdate269 : DatabaseUpdate
    {
        #region Konstruktor

        public DatabaseUpdate269()
            : base(269) { }

        #endregion Konstruktor

        /// <summary>
        /// Diese Funktion ist für die interne Verarbeitung vorgesehen und führt das Datenbank-Update aus.
        /// Der Code, der hier ausgeführt wird, sollte nur dann erfolgen, wenn die Tabellenstukturen sich geändert hat.
        /// </summary>
        /// <param name="connection">Sie können diese Datenverbindung nutzen, um ein Statement auszuführen.</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {

            OnMessageAnnounced("Hinzufügen der Tabelle BIN_SNAPSHOT");

            var snapshotScheam = new System.Collections.Generic.List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("valid_from", MySqlDbType.DateTime, true, false, false, null),
                new("bin_id", MySqlDbType.Int32),
                new("fraction_id", MySqlDbType.Int32),
            };
            MySqlSchema.CreateTable((MySqlConnection)connection, "bin_snapshot", snapshotScheam);

            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "bin_snapshot",
                "bin_id",
                "bin",
                "id",
                "FK_bin_snapshot_bin",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            // Unlike the bin key, the fraction key uses Cascade as its second action, so that kind
            // of change on fraction carries over to the snapshot rows instead of being blocked.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "bin_snapshot",
                "fraction_id",
                "fraction",
                "id",
                "FK_bin_snapshot_fraction",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            // The index covers bin_id first and then valid_from. Because it starts with bin_id, it
            // can also back the bin foreign key.
            MySqlSchema.AddIndex(
                (MySqlConnection)connection,
                "bin_snapshot",
                "INDEX_bin_id_valid_from",
                Zalnetec.Library.Database.MySql.IndexType.BTree,
                false,
                new string[] { "bin_id", "valid_from" });

            OnMessageAnnounced("Die Tabelle BIN_SNAPSHOT wird initial befüllt");
            CreateBinSnapshots(connection);
        }

        /// <summary>
        /// Copies every bin with a single INSERT ... SELECT inside a transaction. On failure the
        /// insert is rolled back and a new exception with a fixed message is thrown, without the
        /// original exception attached as its inner exception.
        /// </summary>
        private void CreateBinSnapshots(System.Data.IDbConnection connection)
        {
            using var command = connection.CreateCommand();
            using var transaction = connection.BeginTransaction();
            try
            {
                // A bin whose created value is NULL gets 0001-01-01 00:00:00 as valid_from, so
                // every bin receives a snapshot starting at the earliest possible date.
                command.CommandText = "INSERT INTO bin_snapshot (valid_from, bin_id, fraction_id) SELECT COALESCE(created, '0001-01-01 00:00:00'), id, fraction_id FROM bin;";
                command.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (System.Exception)
            {
                transaction?.Rollback();
                throw new System.Exception("Initialization of table bin_snapshot failed.");
            }
        }
    }
}
