/*
 * Schema update 104 creates vehicle_tour_mapping, which links vehicles to tours with a time
 * column. Execute builds the column list and creates the table on InnoDB with id as the primary
 * key. It then adds keys to vehicle and tour; the table must exist before either key is added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate104 : DatabaseUpdate
    {
        public DatabaseUpdate104() : base(104)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // Neue Tabelle VEHICLE_TOUR_MAPPING
            List<ColumnSchema> columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false, null));
            // id_vehicle and id_tour use a shorter ColumnSchema overload than id and differ only
            // in the first flag.
            columns.Add(new ColumnSchema("id_vehicle", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, null));
            // time uses the overload that takes just a type and the text CURRENT_TIMESTAMP.
            columns.Add(new ColumnSchema("time", MySql.Data.MySqlClient.MySqlDbType.Timestamp, "CURRENT_TIMESTAMP"));

            // Erstellt die neue Tabelle
            MySqlSchema.CreateTable(connection as MySql.Data.MySqlClient.MySqlConnection, "vehicle_tour_mapping", columns, "id", Engine.InnoDB);

            // Fügt die Fremdschlüssel ein
            MySqlSchema.AddForeignKey(connection as MySql.Data.MySqlClient.MySqlConnection, "vehicle_tour_mapping", "id_vehicle", "vehicle", "id", "FK_vehicle_tour_mapping_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            // The tour key passes SetNull as its second action, which MySQL allows only while
            // id_tour accepts NULL.
            MySqlSchema.AddForeignKey(connection as MySql.Data.MySqlClient.MySqlConnection, "vehicle_tour_mapping", "id_tour", "tour", "id", "FK_vehicle_tour_mapping_tour", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
        }
    }
}
