/*
 * Drops bin_change_management.zone and renames collection_tariff.volume to volume_to_drop, a
 * column that DatabaseUpdate326 later drops.
 */
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate325 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate325()
            : base(325)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Die Spalte 'bin_change_management.zone' wird gelöscht…");
            MySqlSchema.DropColumn(connection, "bin_change_management", "zone");

            OnMessageAnnounced("Die Spalte 'collection_tariff.volume' wird in 'collection_tariff.volume_to_drop' umbenannt, um diese später zu löschen…");
            // The rename keeps the column and its values in place until DatabaseUpdate326 deletes
            // volume_to_drop.
            MySqlSchema.Rename(connection, "collection_tariff", "volume", "volume_to_drop", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");
        }
    }
}
