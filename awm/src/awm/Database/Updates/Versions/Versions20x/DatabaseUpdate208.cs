/*
 * Creates the InnoDB table collectionpoint_tour_change with id as key and columns tour_id,
 * collectionpoint_id, action and date. It then adds foreign keys from tour_id to tour.id and from
 * collectionpoint_id to collectionpoint.id, each with noAction for both actions.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate208 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate208() : base(208)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Neue Tabelle collectionpoint_tour_change hinzufügen");
            var columns = new System.Collections.Generic.List<ColumnSchema>();
            // ColumnSchema takes six arguments here, one boolean more than in updates 80 and 86;
            // the first boolean is true for every column in this table.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            columns.Add(new ColumnSchema("tour_id", MySqlDbType.Int32, true, false, false, null));
            columns.Add(new ColumnSchema("collectionpoint_id", MySqlDbType.Int32, true, false, false, null));
            columns.Add(new ColumnSchema("action", MySqlDbType.Int32, true, false, false, null));
            columns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, null));
            // The table must exist before the two foreign keys below; the hard casts throw for a
            // connection that is not a MySqlConnection.
            MySqlSchema.CreateTable((MySqlConnection)connection, "collectionpoint_tour_change", columns, "id", Engine.innodb);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint_tour_change", "tour_id", "tour", "id", "FK_collectionpoint_tour_change_tour_id", ForeignKeyAction.noAction, ForeignKeyAction.noAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint_tour_change", "collectionpoint_id", "collectionpoint", "id", "FK_collectionpoint_tour_change_collectionpoint_id", ForeignKeyAction.noAction, ForeignKeyAction.noAction);
        }
    }
}
