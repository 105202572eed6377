/*
 * Schema step 158. It reworks container_slot by dropping one of its foreign keys and renaming
 * container_type_id to container_type_kind. It then adds integer columns to container_depot,
 * vehicle, orders and order_item. The calls run in order on one connection, and each group is
 * announced first.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate158 : DatabaseUpdate
    {

        public DatabaseUpdate158()
            : base(158)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle container__slot anpassen");
            MySqlSchema.DropForeignKey(connection, "container_slot", "FK_container_slot_container_slot_group");
            // Existing values stay under the new name. The rename passes true and "0", where the
            // step that added the column passed false and null.
            MySqlSchema.Rename(connection, "container_slot", "container_type_id", "container_type_kind", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, "0");

            OnMessageAnnounced("Tabelle container__depot um Spalte management__type erweitern");
            MySqlSchema.AddColumn(connection, connection.Database, "container_depot", "type", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Tabelle vehicle um Spalte supported__container__kinds erweitern");
            // Int64 gives room for a 64-bit value. Unlike the other columns added here, its first
            // flag is true.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "supported_container_kinds", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false, true, false, "0");

            OnMessageAnnounced("Tabelle orders und order__item um Spalte state erweitern");
            MySqlSchema.AddColumn(connection, connection.Database, "orders", "state", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "order_item", "state", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");
        }

    }
}
