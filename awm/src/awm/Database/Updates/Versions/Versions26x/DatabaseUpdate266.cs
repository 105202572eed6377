/*
 * Extends the schema for driver notifications, complaints, complaint types and bin change
 * management by adding columns, creating the complaint_category table and linking new id columns
 * to fraction, bin and complaint_category through foreign keys. Execute runs every step in a fixed
 * order and announces each group through OnMessageAnnounced. Each column is added before its
 * foreign key, and several AFTER clauses name a column added just before, so the steps cannot be
 * reordered freely.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    /// <summary>
    /// Version 2.26.6
    /// </summary>
    public sealed class DatabaseUpdate266 : DatabaseUpdate
    {
        #region Konstruktor

        /// <summary>
        /// Registers this update with version number 266, even though the file name is 267.
        /// </summary>
        public DatabaseUpdate266()
            :base(266) { }

        #endregion Konstruktor

        /// <summary>
        /// Receives the connection from the base class; AddForeignKey and CreateTable take it cast
        /// to MySqlConnection, so a connection of another type fails with an InvalidCastException
        /// at the first such cast.
        /// </summary>
        protected override void Execute(System.Data.IDbConnection connection)
        {

            #region Tabellen erweitern

            OnMessageAnnounced("Füge Spalte driver_notification_list.fraction_id hinzu");

            // The column must exist before FK_driver_notification_list_fraction is added below.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "driver_notification_list",
                "fraction_id",
                MySqlDbType.Int32,
                false, false, false, false,
                null, "AFTER type");

            // With Cascade, deleting a fraction also deletes its notification lists.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "driver_notification_list",
                "fraction_id",
                "fraction",
                "id",
                "FK_driver_notification_list_fraction",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);


            OnMessageAnnounced("Füge Spalte driver_notification.bin_id hinzu");

            // Placed after tour_id; the is_bin_emptied step below positions itself after this
            // column, so it has to run later.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "driver_notification",
                "bin_id",
                MySqlDbType.Int32,
                false, false, false, false,
                null, "AFTER tour_id");

            // With Cascade, deleting a bin also deletes driver notifications that refer to it.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "driver_notification",
                "bin_id",
                "bin",
                "id",
                "FK_driver_notification_bin",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge Spalte driver_notification.is_bin_emptied hinzu");

            // Depends on bin_id from the step above for its position.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "driver_notification",
                "is_bin_emptied",
                MySqlDbType.Bit,
                false, false, false, false,
                null, "AFTER bin_id");

            // Adds five complaint columns in a chain: each one's AFTER clause names the column
            // added just before it, ending with released after amount_unit.
            OnMessageAnnounced("Füge Spalten zu complaint hinzu");

            // Not nullable with default 0, so existing complaints start as not invoiceable.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "invoiceable",
                MySqlDbType.Bit,
                false, false, true, false,
                "0", "AFTER original_pickup_date");

            // Relies on invoiceable having been added by the previous call.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "invoice_planned_date",
                MySqlDbType.DateTime,
                false, false, false, false,
                null, "AFTER invoiceable");

            // Relies on invoice_planned_date from the previous call.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "amount",
                MySqlDbType.Double,
                false, false, false, false,
                null, "AFTER invoice_planned_date");

            // The first flag differs from the neighbouring columns, so check the AddColumn
            // signature before changing it.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "amount_unit",
                MySqlDbType.Int32,
                true, false, false, false,
                null, "AFTER amount");

            // Uses the same flags and default "0" as invoiceable.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "released",
                MySqlDbType.Bit,
                false, false, true, false,
                "0", "AFTER amount_unit");

            OnMessageAnnounced("Füge Spalte complaint_type.fraction_id hinzu");

            // Added before FK_complaint_type_fraction, which needs the column.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint_type",
                "fraction_id",
                MySqlDbType.Int32,
                false, false, false, false,
                null, "AFTER kind");

            // With Cascade on delete, removing a fraction also removes its complaint types.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "complaint_type",
                "fraction_id",
                "fraction",
                "id",
                "FK_complaint_type_fraction",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            // The category table is built from the ColumnSchema list below, then gets its fraction
            // foreign key before complaint refers to it.
            OnMessageAnnounced("Erstelle Tabelle complaint_category");
            // The fraction id is optional, so a category can exist without a fraction.
            var complaintCategorySchema = new System.Collections.Generic.List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, true),
                new("name", MySqlDbType.VarChar, true),
                new("fraction_id", MySqlDbType.Int32),
            };
            // The category table must exist before complaint.complaint_category_id can reference
            // it.
            MySqlSchema.CreateTable((MySqlConnection)connection, "complaint_category", complaintCategorySchema);

            // Together with FK_complaint_complaint_category, deleting a fraction deletes its
            // categories, and that in turn deletes complaints in those categories.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "complaint_category",
                "fraction_id",
                "fraction",
                "id",
                "FK_complaint_category_fraction",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge Spalte complaint.complaint_category_id hinzu");

            // Uses the same flags as amount_unit, which differ from most of the other added
            // columns; it must exist before FK_complaint_complaint_category.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "complaint",
                "complaint_category_id",
                MySqlDbType.Int32,
                true, false, false, false,
                null, "AFTER complaint_type_id");

            // With Cascade, deleting a category also deletes its complaints.
            MySqlSchema.AddForeignKey(
                (MySqlConnection)connection,
                "complaint",
                "complaint_category_id",
                "complaint_category",
                "id",
                "FK_complaint_complaint_category",
                Zalnetec.Library.Database.ForeignKeyAction.Cascade,
                Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge Spalte bin_change_management.district hinzu");

            // Adds district as VarChar after city; no length is passed here, so the length comes
            // from how AddColumn handles VarChar.
            MySqlSchema.AddColumn(
                connection,
                connection.Database,
                "bin_change_management",
                "district",
                MySqlDbType.VarChar,
                false, false, false, false,
                null, "AFTER city");



            #endregion
        }
    }
}
