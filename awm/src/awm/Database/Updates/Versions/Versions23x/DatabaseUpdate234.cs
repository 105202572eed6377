/*
 * Creates two InnoDB tables for route status tracking and links them with foreign keys.
 * route_status rows point to tour, and route_status_entry rows point to route_status, vehicle and
 * collectionpoint. Execute runs these steps in a fixed order and announces each stage through
 * OnMessageAnnounced before the schema call. route_status must exist before the entry table's key
 * to it can be added, because a foreign key needs the table it references.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using log4net;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate234 : DatabaseUpdate
    {
        /// <summary>
        /// Passes the update number 234 to the DatabaseUpdate base constructor.
        /// </summary>
        public DatabaseUpdate234() : base(234)
        {
        }

        /// <summary>
        /// Each schema call casts the connection to MySqlConnection, so any other IDbConnection
        /// implementation makes the first cast throw InvalidCastException.
        /// </summary>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            
            this.OnMessageAnnounced("Erstelle Tabelle route_status");
            List<ColumnSchema> tableColumns = new List<ColumnSchema>();
            tableColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            tableColumns.Add(new ColumnSchema("tour_id", MySqlDbType.Int32, true, false));
            tableColumns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false));
            // InnoDB is chosen here and again for the entry table, because MySQL enforces foreign
            // keys with InnoDB, while its MyISAM engine ignores them, and the keys added below
            // depend on that.
            MySqlSchema.CreateTable((MySqlConnection)connection, "route_status", tableColumns, "id", Engine.InnoDB);

            this.OnMessageAnnounced("Füge Foreign Keys zur Tabelle route_status hinzu ");
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySqlConnection)connection, "route_status", "tour_id", "tour", "id",
                "FK_route_status_tour_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);

            this.OnMessageAnnounced("Erstelle Tabelle route_status_entry");
            List<ColumnSchema> tableColumns2 = new List<ColumnSchema>();
            tableColumns2.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            tableColumns2.Add(new ColumnSchema("route_status_id", MySqlDbType.Int32, true, false));
            tableColumns2.Add(new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false));
            tableColumns2.Add(new ColumnSchema("collectionpoint_id", MySqlDbType.Int32, true, false));
            tableColumns2.Add(new ColumnSchema("sequence", MySqlDbType.Int32, true, false));
            tableColumns2.Add(new ColumnSchema("time", MySqlDbType.DateTime, true, false));
            tableColumns2.Add(new ColumnSchema("status", MySqlDbType.Int32, true, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "route_status_entry", tableColumns2, "id", Engine.InnoDB);

            this.OnMessageAnnounced("Füge Foreign Keys zur Tabelle route_status_entry hinzu ");
            // This runs after route_status has been created above, and both id columns are
            // declared Int32, so the referencing column has the same type as the key it points to.
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySqlConnection)connection, "route_status_entry", "route_status_id", "route_status", "id",
                "FK__route_status_entry_route_status_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);

            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySqlConnection)connection, "route_status_entry", "vehicle_id", "vehicle", "id",
                "FK__route_status_entry_vehicle_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);

            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySqlConnection)connection, "route_status_entry", "collectionpoint_id", "collectionpoint", "id",
                "FK__route_status_entry_collectionpoint_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);
        }
    }
}
