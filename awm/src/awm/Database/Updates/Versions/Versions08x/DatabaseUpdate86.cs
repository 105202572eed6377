/*
 * Builds two linked InnoDB tables. mission_list holds a uniquely named list with a begin location,
 * an end location and a vehicle, each a foreign key; mission_stop holds the stops of a list, each
 * pointing to a collection point and to its mission_list. The ColumnSchema lists are filled in
 * column order and passed to CreateTable with id as key, and only then are unique and foreign keys
 * added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate86 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate86() : base(86)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            var columns = new System.Collections.Generic.List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, null));
            columns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""));
            columns.Add(new ColumnSchema("id_begin", MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("id_end", MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("id_vehicle", MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("last_change", MySqlDbType.Timestamp, false, false, "CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable(connection as MySqlConnection, "mission_list", columns, "id", Engine.innodb);
            // UniqueName makes name unique within mission_list, so inserting a second list with an
            // existing name fails.
            MySqlSchema.AddUnique(connection as MySqlConnection, "mission_list", "name", "UniqueName");
            // The three mission_list keys pass noAction and then cascade as their two actions,
            // whereas the mission_stop keys below pass noAction twice.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_list", "id_begin", "location", "id", "FK_mission_list_begin", ForeignKeyAction.noAction, ForeignKeyAction.cascade);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_list", "id_end", "location", "id", "FK_mission_list_end", ForeignKeyAction.noAction, ForeignKeyAction.cascade);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_list", "id_vehicle", "vehicle", "id", "FK_mission_list_vehicle", ForeignKeyAction.noAction, ForeignKeyAction.cascade);
            
            // columns gets a fresh list; adding to the old one would carry mission_list's columns
            // into mission_stop.
            columns = new System.Collections.Generic.List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, null));
            columns.Add(new ColumnSchema("id_collectionpoint", MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("id_mission_list", MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("description", MySqlDbType.VarChar, false, false, "NULL"));
            columns.Add(new ColumnSchema("last_change", MySqlDbType.Timestamp, false, false, "CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable(connection as MySqlConnection, "mission_stop", columns, "id", Engine.innodb);
            // This key points at mission_list, which is why mission_list is created first in this
            // method.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_stop", "id_mission_list", "mission_list", "id", "FK_mission_stop_list", ForeignKeyAction.noAction, ForeignKeyAction.noAction);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "mission_stop", "id_collectionpoint", "collectionpoint", "id", "FK_mission_stop_collection_point", ForeignKeyAction.noAction, ForeignKeyAction.noAction);
        }
    }
}
