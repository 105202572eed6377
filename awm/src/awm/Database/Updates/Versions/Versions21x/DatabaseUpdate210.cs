/*
 * Adds ten columns to five existing tables (vehicle, tour, fraction, waste_contractor and
 * community) in the database the connection is using. Execute announces a message before each
 * table's group of columns, then calls MySqlSchema.AddColumn once per column, with all four
 * trailing flags false.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate210 : DatabaseUpdate
	{


		/// <summary>
		/// Hands the number 210 to the DatabaseUpdate base constructor; every other update here
		/// follows the same pattern with its own number.
		/// </summary>
		public DatabaseUpdate210()
			: base(210) { }


		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Füge zwei neue Spalten zur Tabelle VEHILCE hinzu");
			// connection.Database gives the name of the database the open connection is using, so
			// each column is added to the table in that schema.
			MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "valid_from", MySqlDbType.DateTime, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "valid_until", MySqlDbType.DateTime, false, false, false, false);

			this.OnMessageAnnounced("Füge vier neue Spalten zur Tabelle TOUR hinzu");
			// external_name and hand_over_gln are used again by update 219, which places
			// external_number after external_name and renames hand_over_gln, so these columns must
			// exist before that update runs.
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "external_name", MySqlDbType.VarChar, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "region_number", MySqlDbType.VarChar, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "hand_over_gln", MySqlDbType.VarChar, false, false, false, false);
			// id_waste_contractor is added as a plain Int32 column; no foreign key to
			// waste_contractor is created in this update.
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "id_waste_contractor", MySqlDbType.Int32, false, false, false, false);


			this.OnMessageAnnounced("Füge zwei neue Spalten zur Tabelle FRAKTION hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "fraction", "product_number", MySqlDbType.VarChar, false, false, false, false);
			MySqlSchema.AddColumn(connection, connection.Database, "fraction", "product_name", MySqlDbType.VarChar, false, false, false, false);

			this.OnMessageAnnounced("Füge eine neue Spalten zur Tabelle ENTSORGER hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "number", MySqlDbType.VarChar, false, false, false, false);

			this.OnMessageAnnounced("Füge eine neue Spalten zur Tabelle GEMEINDE hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "community", "global_location_number", MySqlDbType.VarChar, false, false, false, false);


		}
	}
}
