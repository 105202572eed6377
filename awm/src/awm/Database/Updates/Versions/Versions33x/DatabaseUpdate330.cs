/*
 * Version 330 schema step: removes the foreign key FK_bin_tariff_id from table bin, then drops the
 * column bin.tariff_id_to_delete, announcing the step first.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate330 : DatabaseUpdate
    {
        public DatabaseUpdate330() : base(330)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte 'bin.tariff_id' entfernen...");
            MySqlSchema.DropForeignKey(connection, "bin", "FK_bin_tariff_id");
            MySqlSchema.DropColumn(connection, "bin", "tariff_id_to_delete");
        }
    }
}
