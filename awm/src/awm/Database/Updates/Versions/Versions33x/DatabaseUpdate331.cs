/*
 * Version 331 schema step: adds a nullable bin_type.workload column and a
 * collection_service.workload_factor column, reusing one command object for both ALTER statements.
 */
using System.Data;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate331 : DatabaseUpdate
    {
        public DatabaseUpdate331() : base(331)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // Neue Spalte für Arbeitsscheineheitenanzahl „bin_type.workload“ erstellen
            OnMessageAnnounced("Spalte 'bin_type.workload' hinzufügen...");
            using var command = connection.CreateCommand();
            // DECIMAL(5,2) holds values up to 999.99; existing bin types get NULL.
            command.CommandText = @"ALTER TABLE bin_type ADD COLUMN `workload` DECIMAL(5,2) DEFAULT NULL;";
            command.ExecuteNonQuery();

            // Spalte zum Arbeitsscheinfaktor zur Entleerungsart „collection_service.workload_factor“ hinzufügen
            OnMessageAnnounced("Spalte 'collection_service.workload_factor' hinzufügen ...");
            // NOT NULL with DEFAULT 1 gives every existing row a factor of 1.00, so the column can
            // be added to a filled table.
            command.CommandText = @"ALTER TABLE collection_service ADD COLUMN `workload_factor` DECIMAL(5,2) NOT NULL DEFAULT 1;";
            command.ExecuteNonQuery();
        }
    }
}
