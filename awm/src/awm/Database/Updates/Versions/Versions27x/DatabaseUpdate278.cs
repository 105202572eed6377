/*
 * Schema update 278 removes the id_holiday column from collection_exception together with the
 * foreign key on it.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate278 : DatabaseUpdate
    {
        public DatabaseUpdate278() : base(278)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Entferne Spalte id_holiday aus der Tabelle „collection_exception“.");
            // The key goes first because MySQL refuses to drop a column that a foreign key
            // constraint still uses.
            MySqlSchema.DropForeignKey(connection, "collection_exception", "FK_collection_exception_holiday_id_holidays_id");
            MySqlSchema.DropColumn(connection, "collection_exception", "id_holiday");
        }
    }
}
