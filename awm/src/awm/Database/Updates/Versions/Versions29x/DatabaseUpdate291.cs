/*
 * Adds a uniqueness rule to bin_dump_location, an external_id column to weighing_event and two
 * email columns to waste_contractor, placed with MySQL AFTER clauses.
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
	public class DatabaseUpdate291 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate291() : base(291) { }

		#endregion

		#region Öffentlich

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Füge Unique Key zur Tabelle bin_dump_location hinzu");
			// The key spans both columns together, so a bin may link to many dump locations and
			// the reverse, but each bin and dump location pair can appear only once.
			MySqlSchema.AddUnique((MySqlConnection)connection, "bin_dump_location", new List<string>() { "bin_id", "dump_location_id" }, "UNIQUE_bin_id_dump_location_id");

			this.OnMessageAnnounced("Füge Spalte external_id zur Tabelle weighing_event hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "external_id", MySqlDbType.VarChar, false, false, false, false, null, null);

			this.OnMessageAnnounced("Füge Spalten zur Tabelle „waste_contractor hinzu.“");
			MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "email", MySqlDbType.VarChar, false, false, false, false, null, "AFTER country");
			// email_flags is positioned AFTER email, so it must be added after the previous line
			// has created email.
			MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "email_flags", MySqlDbType.Int32, false, false, true, false, "0", "AFTER email");
		}

		#endregion

		#endregion

	}
}
