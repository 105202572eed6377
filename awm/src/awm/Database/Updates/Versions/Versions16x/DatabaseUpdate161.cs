/*
 * Schema update 161 adds the bin_filllevel table and extends two existing tables with new columns.
 * Execute first creates the table, then links bin_id to collectionvat.id. After that it adds
 * opt_state to bulky_waste_tour, which update 160 created, and two duration columns to cluster.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    /// <summary>
    /// Datenbank-Update von Version 16 auf 16
    /// </summary>
    public class DatabaseUpdate161 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Erzeugt ein neues 
        /// <see cref="DatabaseUpdate161"/>.
        /// </summary>
        public DatabaseUpdate161()
            : base(161)
        { }

        /// <summary>
        /// Update der Datenbank
        /// </summary>
        /// <param name="connection">Interface to MySQL-datbase</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            // create table bin fill level
            OnMessageAnnounced("Erstelle Tabelle BIN__FILL__LEVELS");
            // create table structure
            List<ColumnSchema> columns = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("bin_id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("time", MySqlDbType.DateTime, true, false, null),
                new ColumnSchema("value", MySqlDbType.Double, true, false, "0"),
                new ColumnSchema("external_id", MySqlDbType.VarChar, false, false, null),
            };
            // create table
            MySqlSchema.CreateTable((MySqlConnection)connection, "bin_filllevel", columns, "id", Engine.MyISAM);
            // The referenced collectionvat table is not created here and must already exist. Each
            // bin_filllevel row must point at its id.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_filllevel", "bin_id", "collectionvat", "id", "FK_bin_filllevel_bin_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            // Spalte opt_state in Tabelle bulky_waste_tour einfügen
            OnMessageAnnounced("Füge Spalte opt_state der Tabelle BULKY__WASTE__TOUR hinzu");
            // This update relies on update 160 having created bulky_waste_tour.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_tour", "opt_state", MySqlDbType.Int16, false, false, false, false, "0");

            // Spalte in Tabelle cluster hinzufügen
            OnMessageAnnounced("Füge Spalte break_duration und setup_duration der Tabelle CLUSTER hinzu");
            // Both cluster columns are Int32 with the default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "break_duration", MySqlDbType.Int32, true, false, false, false, "0");
            // The setup_duration column is added with the same flags and default as
            // break_duration.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "setup_duration", MySqlDbType.Int32, true, false, false, false, "0");
        }
    }

}
