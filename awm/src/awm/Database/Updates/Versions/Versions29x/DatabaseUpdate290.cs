/*
 * Extends the schema with an external_id column on vehicle_location and a new bin_dump_location
 * table that links bins to dump locations. The link table is created first and its two foreign
 * keys are added afterwards, because a key can only be attached to a table that exists. The
 * referenced bin and dump_location tables must already be present.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x
{
	public class DatabaseUpdate290 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate290() : base(290) { }

		#endregion

		#region Öffentlich

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Füge Spalte „external_id“ zur Tabelle „vehicle_location“ hinzu.");
			MySqlSchema.AddColumn(connection, connection.Database, "vehicle_location", "external_id", MySqlDbType.VarChar, false, false, false, false, null, null);

			this.OnMessageAnnounced("Füge Tabelle „bin_dump_location“ hinzu.");
			MySqlSchema.CreateTable(
				(MySqlConnection)connection, 
				"bin_dump_location", 
				new List<ColumnSchema>()
				{
					new ColumnSchema("id", MySqlDbType.Int32, true, true, true, null),
					new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
					new ColumnSchema("bin_id", MySqlDbType.Int32, true, false, null),
					new ColumnSchema("dump_location_id", MySqlDbType.Int32, true, false, null),
				}, 
				"id", 
				Engine.Default
			);

			// Both actions cascade, so removing a bin or a dump location also removes its link
			// rows instead of being blocked by them.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_dump_location", "bin_id", "bin", "id", "FK_bin_dump_location_bin", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_dump_location", "dump_location_id", "dump_location", "id", "FK_bin_dump_location_dump_location", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
		}

		#endregion

		#endregion

	}
}
