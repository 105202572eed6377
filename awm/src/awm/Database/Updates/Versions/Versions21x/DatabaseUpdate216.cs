/*
 * Drops the foreign key FK_collectionvat_id_service on collectionvat and adds it again under the
 * same name, pointing at collection_service.id with the same actions as before.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate216 : DatabaseUpdate
	{




		public DatabaseUpdate216()
			: base(216) { }



		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Füge einen neuen FK für die Spalte service_id in der Tabelle collectionvat ein");
			// The drop must come first: MySQL rejects a second constraint with an existing name,
			// so adding before dropping would fail.
			MySqlSchema.DropForeignKey(connection, "collectionvat", "FK_collectionvat_id_service");
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionvat", "id_service", "collection_service", "id", "FK_collectionvat_id_service", default(Zalnetec.Library.Database.ForeignKeyAction), Zalnetec.Library.Database.ForeignKeyAction.SetNull);


		}
	}
}
