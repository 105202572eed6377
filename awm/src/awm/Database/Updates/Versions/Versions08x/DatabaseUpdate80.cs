/*
 * Creates the InnoDB table collection_event, keyed on id, with columns time, weight and
 * id_collectionvat. It then ties id_collectionvat to collectionvat.id through the foreign key
 * FK_collectionevent_id_collectionvat, passing noAction for both of its actions.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate80 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate80() : base(80)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Tabelle anlegen
            var idSchena = new ColumnSchema("id", MySqlDbType.Int32, true, true, "NULL");
            var timeSchema = new ColumnSchema("time", MySqlDbType.DateTime);
            var weightSchema = new ColumnSchema("weight", MySqlDbType.Double);
            var idCollectionvatSchema = new ColumnSchema("id_collectionvat", MySqlDbType.Int32);
            // The list order is the order in which the columns are handed to CreateTable.
            var cols = new System.Collections.Generic.List<ColumnSchema>();
            cols.Add(idSchena);
            cols.Add(timeSchema);
            cols.Add(weightSchema);
            cols.Add(idCollectionvatSchema);
            // CreateTable has to run before AddForeignKey, which refers to this table's
            // id_collectionvat column; the as cast yields null for a connection that is not a
            // MySqlConnection.
            MySqlSchema.CreateTable(connection as MySqlConnection, "collection_event", cols, "id", Engine.innodb);

            //Fremdschlüssel collectionvat anlegen
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "collection_event", "id_collectionvat", "collectionvat", "id", "FK_collectionevent_id_collectionvat", ForeignKeyAction.noAction, ForeignKeyAction.noAction);
        }
    }
}
