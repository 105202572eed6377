/*
 * Inserts a database_creation_date entry into the system table, adds an id_service column to
 * collectionvat with a foreign key to collection_service.id, and drops is_deleted from employee.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate215 : DatabaseUpdate
	{


		public DatabaseUpdate215()
			: base(215) { }



		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Füge database_creation_date zur SYSTEM-Tabelle hinzu");
			MySqlQueryHelper.Execute("INSERT INTO " + connection.Database + ".system VALUES ('database_creation_date', '');", connection);


			this.OnMessageAnnounced("Füge neue Spalte service_id zur Tabelle collectionvat hinzu");
			// The trailing "AFTER collectiontime" places the new column directly after
			// collectiontime, so that column must already exist in collectionvat.
			MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "id_service", MySqlDbType.Int32, false, false, false, false, null, "AFTER collectiontime");
			// The first action is left at the enum's default value and the second is SetNull;
			// update 216 drops this key by name and adds it again with the same arguments.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionvat", "id_service", "collection_service", "id", "FK_collectionvat_id_service", default(Zalnetec.Library.Database.ForeignKeyAction), Zalnetec.Library.Database.ForeignKeyAction.SetNull);

			
			this.OnMessageAnnounced("Lösche die Spalte is_deleted aus der Tabelle employee");
			// Dropping is_deleted discards every value stored in it, so any query that reads that
			// column fails afterwards.
			MySqlSchema.DropColumn(connection, "employee", "is_deleted");

		}
	}
}
