/*
 * Finishes moving complaint vehicles and tidies several tables in one ordered sequence of schema
 * calls. The two complaint_planned_vehicle foreign keys are dropped and recreated under new names:
 * the vehicle key with explicit cascades, the complaint key with the library's default actions.
 * tracking_meta loses rows without a tracking_id before that column is modified, then loses its
 * vehicle_id and tour_id columns. complaint.planned_vehicle_id is dropped after DatabaseUpdate323
 * copied its values, and three bin columns are removed.
 */
using Zalnetec.Library.Database.MySql;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate324 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate324()
            : base(324)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Foreign Key zwischen 'complaint_planned_vehicle' und 'complaint' wird angepasst…");
            // Each old constraint is dropped before its replacement is added, so the column ends
            // up with one foreign key under the new name.
            MySqlSchema.DropForeignKey(connection, "complaint_planned_vehicle", "FK_complaint_planned_vehicle_complaint_id");
            MySqlSchema.AddForeignKey(connection as MySql.Data.MySqlClient.MySqlConnection, "complaint_planned_vehicle", "complaint_id", "complaint", "id", "FK_complaint_planned_vehicle_complaint");

            OnMessageAnnounced("Foreign Key zwischen 'complaint_planned_vehicle' und 'vehicle' wird angepasst…");
            MySqlSchema.DropForeignKey(connection, "complaint_planned_vehicle", "FK_complaint_planned_vehicle_vehicle_id");
            MySqlSchema.AddForeignKey(connection as MySql.Data.MySqlClient.MySqlConnection, "complaint_planned_vehicle", "vehicle_id", "vehicle", "id", "FK_complaint_planned_vehicle_vehicle", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Tabelle tracking_meta wird bereinigt…");
            // If the Modify below makes tracking_id NOT NULL, as announced, any remaining NULL row
            // would stop it, so this cleanup runs first.
            DeleteTrackingMeta(connection);
            OnMessageAnnounced("Spalte tracking_meta.tracking_id wird non nullable…");
            MySqlSchema.Modify(connection, "tracking_meta", "tracking_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true);

            OnMessageAnnounced("Lösche die Spalte „tracking_meta.vehicle_id“ ersatzlos…");
            // Each foreign key is dropped before its column, because MySQL refuses to drop a
            // column that a foreign key constraint still uses.
            MySqlSchema.DropForeignKey(connection, "tracking_meta", "FK_tracking_meta_vehicle");
            MySqlSchema.DropColumn(connection, "tracking_meta", "vehicle_id");

            OnMessageAnnounced("Lösche die Spalte „tracking_meta.tour_id“ ersatzlos…");
            MySqlSchema.DropForeignKey(connection, "tracking_meta", "FK_tracking_meta_tour");
            MySqlSchema.DropColumn(connection, "tracking_meta", "tour_id");

            OnMessageAnnounced("Spalte 'bin_change_management.bsi_divergent_start' wird zu  'bin_change_management.target_date' umbenannt…");
            MySqlSchema.Rename(connection, "bin_change_management", "bsi_divergent_start", "target_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, null);

            OnMessageAnnounced("Lösche die Spalte 'complaint.planned_vehicle_id' ersatzlos…");
            MySqlSchema.DropForeignKey(connection, "complaint", "FK_complaint_planned_vehicle_id_vehicle_id");
            // The values of this column were copied into complaint_planned_vehicle by
            // DatabaseUpdate323, so dropping it loses no planned vehicles.
            MySqlSchema.DropColumn(connection, "complaint", "planned_vehicle_id");

            OnMessageAnnounced("Lösche ungenutzte Spalten default_fill_level, is_lockable und is_defect aus bin-Tabelle…");
            MySqlSchema.DropColumn(connection, "bin", "default_fill_level");
            MySqlSchema.DropColumn(connection, "bin", "is_lockable");
            MySqlSchema.DropColumn(connection, "bin", "is_defect");
        }

        /// <summary>
        /// Deletes every tracking_meta row whose tracking_id is NULL inside a transaction. It
        /// commits on success, and on any exception it rolls back and rethrows so the caller still
        /// sees the failure.
        /// </summary>
        private void DeleteTrackingMeta(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        string sql = "DELETE FROM tracking_meta WHERE tracking_id IS NULL";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }

        }
    }
}
