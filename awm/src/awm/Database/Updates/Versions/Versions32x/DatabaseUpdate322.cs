/*
 * Version 322 schema step: adds pickup_point_latitude and pickup_point_longitude as DOUBLE columns
 * to table order. Latitude is added first and placed after external_id, because longitude is
 * positioned AFTER pickup_point_latitude and that column must already exist.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate322 : DatabaseUpdate
    {
        public DatabaseUpdate322() : base(322)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte „order.pickup_point_latitude“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "order", "pickup_point_latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, null, "AFTER external_id");
            
            OnMessageAnnounced("Füge Spalte „order.pickup_point_longitude“ hinzu…");
            MySqlSchema.AddColumn(connection, connection.Database, "order", "pickup_point_longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, null, "AFTER pickup_point_latitude");
        }
    }
}
