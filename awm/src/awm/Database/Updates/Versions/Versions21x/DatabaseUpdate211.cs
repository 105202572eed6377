/*
 * Adds owner and facility text columns to collectionpoint, renames ownername to owner_name in both
 * collectionpoint and collectionvat, and adds an end_of_tour_message text column to tour, with a
 * message announced before each group.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate211 : DatabaseUpdate
	{


		public DatabaseUpdate211()
			: base(211) { }


		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Spalten für Besitzereigenschaften werden hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "owner_number", MySqlDbType.Text, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "owner_phonenumber", MySqlDbType.Text, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "facility_number", MySqlDbType.Text, false, false, false, false);
			// Rename takes the table name but no database name, unlike AddColumn, and redeclares
			// the column as Text with two false flags and a null last argument. The same call on
			// collectionvat gives both tables the column name owner_name.
			MySqlSchema.Rename(connection, "collectionpoint", "ownername", "owner_name", MySqlDbType.Text, false, false, null);
			MySqlSchema.Rename(connection, "collectionvat", "ownername", "owner_name", MySqlDbType.Text, false, false, null);

			this.OnMessageAnnounced("Spalte für die Meldung am Ende einer Tour wird hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "end_of_tour_message", MySqlDbType.Text, false, false, false, false);
		}
	}
}
