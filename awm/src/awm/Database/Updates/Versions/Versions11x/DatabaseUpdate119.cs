/*
 * Removes the roadnetwork and tour links from route. Both foreign keys and the route_id_graph
 * index are dropped first, then the id_roadnetwork and id_tour columns, since MySQL will not drop
 * a column that a foreign key still uses.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate119 : DatabaseUpdate
    {

        public DatabaseUpdate119()
            : base(119)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Entferne Fremschlüssel");
            MySqlSchema.DropForeignKey(connection, "route", "FK_route_id_roadnetwork");
            MySqlSchema.DropForeignKey(connection, "route", "FK_route_tour");
            MySqlSchema.DropIndex(connection, "route", "route_id_graph");
            OnMessageAnnounced("Entferne Spalte ID_ROADNETWORK aus Tabelle ROUTE");
            MySqlSchema.DropColumn(connection, "route", "id_roadnetwork");
            OnMessageAnnounced("Entferne Spalte ID_TOUR aus Tabelle ROUTE");
            MySqlSchema.DropColumn(connection, "route", "id_tour");
        }
    }
}
