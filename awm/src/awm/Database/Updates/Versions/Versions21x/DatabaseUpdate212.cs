/*
 * Adds a global_trade_item_number column to fraction and an external_id column to
 * collectionpoint_type, announcing each change first.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	class DatabaseUpdate212 : DatabaseUpdate
	{


		public DatabaseUpdate212()
			: base(212) { }



		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Spalten GTIN für die Fraktion wird hinzugefügt");
			// The GTIN is stored as Int64 rather than text, so its values are held as numbers and
			// leading zeros are not kept.
			MySqlSchema.AddColumn(connection, connection.Database, "fraction", "global_trade_item_number", MySqlDbType.Int64, false, false, false, false);


			this.OnMessageAnnounced("Spalte External ID einen Sammelstellentyp wird hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_type", "external_id", MySqlDbType.VarChar, false, false, false, false);

		}
	}
}
