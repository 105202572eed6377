/*
 * Creates the table waste_contractor_branch, which pairs a waste_contractor with a branch. It
 * guards the table with a unique key and two foreign keys, and then adds a no_export column to
 * tracking.
 */
using System.Collections.Generic;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Release 2.26.4
    /// </summary>
    internal class DatabaseUpdate264: DatabaseUpdate
    {
        #region Konstruktor
        
        public DatabaseUpdate264()
            : base(264)
        {
        }
        
        #endregion
        
        #region Methoden
        
        protected override void Execute(System.Data.IDbConnection connection)
        {
            
            #region Erstelle Tabelle waste_contractor_branch

            OnMessageAnnounced("Erstelle Tabelle waste_contractor_branch");
            // Uses the shorter ColumnSchema constructor, and only id gets true as its second flag.
            var usersSchema = new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("waste_contractor_id", MySqlDbType.Int32, true),
                new("branch_id", MySqlDbType.Int32, true),
            };

            MySqlSchema.CreateTable((MySqlConnection)connection, "waste_contractor_branch", usersSchema);

            OnMessageAnnounced("Füge Unique Key zur Tabelle waste_contractor_branch hinzu");
            // The unique key on branch_id and waste_contractor_id lets each pair occur only once.
            // Because the key starts with branch_id, InnoDB can use it as the index that the
            // branch foreign key needs.
            MySqlSchema.AddUnique((MySqlConnection)connection, "waste_contractor_branch", new List<string> { "branch_id", "waste_contractor_id" }, "IX_UQ_waste_contractor_id_branch_id");

            OnMessageAnnounced("Füge Foreign Keys zur Tabelle waste_contractor_branch hinzu");
            // Both foreign keys use Restrict for both actions, so a branch or a waste_contractor
            // cannot be deleted while a row here refers to it.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_contractor_branch", "branch_id", "branch", "id", "FK_waste_contractor_branch_branch_id", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_contractor_branch", "waste_contractor_id", "waste_contractor", "id", "FK_waste_contractor_branch_waste_contractor_id", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            #endregion
            
            #region Erweitere Tabelle tracking
            
            OnMessageAnnounced("Füge Spalte no_export zur Tabelle tracking hinzu");
            // no_export gets the default 0 and is placed after is_exported, which must already
            // exist in tracking or the statement fails.
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "no_export", MySqlDbType.Int32, false, false, true, false, "0", "AFTER is_exported");

            #endregion
       }
        
        #endregion
    }
}
