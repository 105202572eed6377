/*
 * Adds one Int64 column, is_invalid, to the tracking table through a single AddColumn call; the
 * AFTER clause places it right after no_export, so that column must already exist.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x
{
	public class DatabaseUpdate292 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate292() : base(292) { }

		#endregion

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Füge Spalte is_invalid zur Tabelle „tracking hinzu.“");
			MySqlSchema.AddColumn(connection, connection.Database, "tracking", "is_invalid", MySqlDbType.Int64, false, false, false, false, null, "AFTER no_export");
		}

		#endregion
	}
}
