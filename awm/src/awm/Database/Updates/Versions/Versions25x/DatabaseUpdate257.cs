/*
 * Creates four new tables (keycard, waste_lock, waste_lock_bin and disposal) and then changes the
 * type of vehicle.external_id to LongText. Each table is built from a list of ColumnSchema entries
 * and passed to MySqlSchema.CreateTable with the InnoDB engine. A foreign key is added only after
 * both the referencing table and the referenced table exist. Every foreign key uses Restrict for
 * both actions, so a referenced row in keycard, waste_lock, bin or fraction cannot be removed
 * while a row in the new tables still points at it. The tables bin and fraction must already exist
 * before this update runs.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    /// <summary>
    /// Release 2.25.7
    /// </summary>
    public class DatabaseUpdate257 : DatabaseUpdate
    {
        #region Konstruktor

        public DatabaseUpdate257()
            : base(257)
        {
        }

        #endregion

        #region Methoden

        /// <summary>
        /// The connection is cast to MySqlConnection for CreateTable and AddForeignKey, so only a
        /// MySQL connection works here. The steps run in the order written, and an exception stops
        /// the remaining ones. Tables created before the failure stay in place, because MySQL
        /// commits each DDL statement implicitly.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle KEYCARD");
            // usersSchema holds the columns of keycard. valid_from and last_change get
            // CURRENT_TIMESTAMP as their default, while valid_until and external_id get no
            // default.
            var usersSchema = new List<ColumnSchema>();
            usersSchema.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            usersSchema.Add(new ColumnSchema("code", MySqlDbType.VarChar, true, false, false, ""));
            usersSchema.Add(new ColumnSchema("valid_from", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            usersSchema.Add(new ColumnSchema("valid_until", MySqlDbType.Datetime, false, false, false, null));
            usersSchema.Add(new ColumnSchema("last_change", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            usersSchema.Add(new ColumnSchema("external_id", MySqlDbType.VarChar, false, false, false, null));
            // InnoDB is needed because MySQL enforces foreign keys only on that engine, and
            // disposal later references this table.
            MySqlSchema.CreateTable((MySqlConnection)connection, "keycard", usersSchema, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Erstelle neue Tabelle WASTE_LOCK");
            var driversSchema = new List<ColumnSchema>();
            driversSchema.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            driversSchema.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, null));
            driversSchema.Add(new ColumnSchema("code", MySqlDbType.VarChar, true, false, false, null));
            driversSchema.Add(new ColumnSchema("last_change", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            driversSchema.Add(new ColumnSchema("external_id", MySqlDbType.VarChar, false, false, false, null));
            driversSchema.Add(new ColumnSchema("deleted", MySqlDbType.Datetime, false, false, false, null));
            // waste_lock is created before waste_lock_bin and disposal, because both of them
            // reference its id.
            MySqlSchema.CreateTable((MySqlConnection)connection, "waste_lock", driversSchema, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Erstelle neue Tabelle WASTE_LOCK_BIN");
            // driverFractionSchema holds the columns of waste_lock_bin, which carries a
            // waste_lock_id and a bin_id.
            var driverFractionSchema = new List<ColumnSchema>();
            driverFractionSchema.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            driverFractionSchema.Add(new ColumnSchema("waste_lock_id", MySqlDbType.Int32, true, false, false, null));
            driverFractionSchema.Add(new ColumnSchema("bin_id", MySqlDbType.Int32, false, false, false, null));
            driverFractionSchema.Add(new ColumnSchema("valid_from", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            driverFractionSchema.Add(new ColumnSchema("last_change", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "waste_lock_bin", driverFractionSchema, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            // This foreign key can only be added now that both waste_lock and waste_lock_bin
            // exist. With Restrict, a waste_lock row cannot be deleted while a waste_lock_bin row
            // still refers to it.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "waste_lock_bin",
                "waste_lock_id",
                "waste_lock",
                "id",
                "FK_waste_lock_bin_waste_lock",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            // References the table bin, which this update does not create, so bin must come from
            // an earlier update.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "waste_lock_bin",
                "bin_id",
                "bin",
                "id",
                "FK_waste_lock_bin_bin",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            OnMessageAnnounced("Erstelle neue Tabelle DISPOSAL");
            // binEmptyingSchema holds the columns of disposal. keycard_code is stored as text next
            // to the keycard_id reference.
            var binEmptyingSchema = new List<ColumnSchema>();
            binEmptyingSchema.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            binEmptyingSchema.Add(new ColumnSchema("time", MySqlDbType.Datetime, true, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("keycard_code", MySqlDbType.VarChar, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("keycard_id", MySqlDbType.Int32, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("waste_lock_id", MySqlDbType.Int32, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("bin_id", MySqlDbType.Int32, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("fraction_id", MySqlDbType.Int32, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("weight", MySqlDbType.Double, false, false, false, null));
            binEmptyingSchema.Add(new ColumnSchema("last_change", MySqlDbType.Datetime, true, false, false, "CURRENT_TIMESTAMP"));
            binEmptyingSchema.Add(new ColumnSchema("external_id", MySqlDbType.VarChar, false, false, false, null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "disposal", binEmptyingSchema, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);
            // The four foreign keys of disposal point at keycard, waste_lock, bin and fraction.
            // All four tables must exist at this point, which is why keycard and waste_lock are
            // created earlier in this method.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "disposal",
                "keycard_id",
                "keycard",
                "id",
                "FK_disposal_keycard",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "disposal",
                "waste_lock_id",
                "waste_lock",
                "id",
                "FK_disposal_waste_lock",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "disposal",
                "bin_id",
                "bin",
                "id",
                "FK_disposal_bin",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            // fraction, like bin, has to exist already, because no step here creates it.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "disposal",
                "fraction_id",
                "fraction",
                "id",
                "FK_disposal_fraction",
                Zalnetec.Library.Database.ForeignKeyAction.Restrict,
                Zalnetec.Library.Database.ForeignKeyAction.Restrict);

            OnMessageAnnounced("Ändere Spalte EXTERNAL_ID aus der VEHICLE-Tabelle");
            // Changes the type of the existing column in place. Modify receives the connection
            // without a cast.
            MySqlSchema.Modify(connection, "vehicle", "external_id", MySqlDbType.LongText, false, null);
        }

        #endregion
    }
}
