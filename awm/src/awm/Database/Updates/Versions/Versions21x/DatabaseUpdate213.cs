/*
 * Creates the vehicle_absence table, which holds a valid_from/valid_until period and a reason text
 * for a vehicle referenced by id_vehicle, and then ties id_vehicle to vehicle.id with a foreign
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	class DatabaseUpdate213 : DatabaseUpdate
	{


		public DatabaseUpdate213()
			: base(213) { }


		protected override void Execute(IDbConnection connection)
		{

			this.OnMessageAnnounced("Neue Tabelle vehicle_absence hinzufügen");
			var columns = new List<ColumnSchema>()
			{
				new ColumnSchema("id", MySqlDbType.Int32, true, true),
				new ColumnSchema("id_vehicle", MySqlDbType.Int32, true),
				new ColumnSchema("valid_from", MySqlDbType.DateTime, true),
				new ColumnSchema("valid_until", MySqlDbType.DateTime, true),
				new ColumnSchema("reason", MySqlDbType.VarChar)
			};
			// The connection is cast to MySqlConnection, so a connection of any other type throws
			// InvalidCastException. "id" is passed as the key column, and the table must exist
			// before the foreign key on the next line can be added.
			MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle_absence", columns, "id");
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_absence", "id_vehicle", "vehicle", "id", "FK_vehicle_absence_vehicle_id");




		}
	}
}
