/*
 * Adds seven invoice address columns to both bulky_waste_address and bulky_waste_order, removes
 * the old invoice_address column from bulky_waste_order, and inserts two settings rows into the
 * system table. The columns are added through AddColumn's short form, which takes only a table, a
 * name and a type. The inserts are sent as raw SQL through MySqlQueryHelper.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate214 : DatabaseUpdate
	{


		public DatabaseUpdate214()
			: base(214) { }



		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Füge sieben neue Spalten zur BULKY_WASTE_ADDRESS hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_street", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_housenumber", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_topnumber", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_zipcode", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_city", MySqlDbType.VarChar);
			// invoice_country is the only Int32 among the seven columns, and the other invoice
			// fields are VarChar; the bulky_waste_order block below repeats the same names and
			// types.
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_country", MySqlDbType.Int32);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "invoice_email", MySqlDbType.VarChar);

			this.OnMessageAnnounced("Füge sieben neue Spalten zur BULKY_WASTE_ORDER hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_street", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_housenumber", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_topnumber", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_zipcode", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_city", MySqlDbType.VarChar);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_country", MySqlDbType.Int32);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_email", MySqlDbType.VarChar);


			// The drop runs after the new columns are added, but nothing here copies the values of
			// invoice_address into them, so whatever that column held is gone once this step
			// completes.
			this.OnMessageAnnounced("Lösche Spalte Rechnungsadresse aus BULKY_WASTE_ORDER Tabelle");
			MySqlSchema.DropColumn(connection, "bulky_waste_order", "invoice_address");

			// The table name is built by prefixing connection.Database; for example, a database
			// named awm yields INSERT INTO awm.system VALUES (...). VALUES lists exactly two
			// values without column names, so they fill the first two columns of the system table
			// in order.
			MySqlQueryHelper.Execute("INSERT INTO " + connection.Database + ".system VALUES ('free_bulkywasteorders_per_year_threshold', '1');", connection);
			MySqlQueryHelper.Execute("INSERT INTO " + connection.Database + ".system VALUES ('database_creator', '');", connection);

		}

	}
}
