/*
 * Replaces the unique key on street with a wider one that includes zipcode, and adds a
 * default_bag_volume column to fraction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
	public class DatabaseUpdate229 : DatabaseUpdate
	{


		public DatabaseUpdate229()
			: base(229) { }


		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Aktualisiere UniqueKey für Street-Tabelle");
			// Dropping the old key on street_code and city_code is what allows the same pair under
			// different zipcodes, for example street 12 in city 4 with zipcodes 1010 and 1020; the
			// new key still rejects a repeat of all three values.
			MySqlSchema.DropUniqueKey((MySqlConnection)connection, "street", "UNIQUE_street_and_city_code");
			MySqlSchema.AddUnique((MySqlConnection)connection, "street", new List<string> { "street_code", "city_code", "zipcode" }, "UNIQUE_street_city_code_zipcode");


			this.OnMessageAnnounced("Füge Spalte default_bag_volume zu fraction hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "fraction", "default_bag_volume", MySqlDbType.Int32, false, false, false, false, "NULL");

		}
	}
}
