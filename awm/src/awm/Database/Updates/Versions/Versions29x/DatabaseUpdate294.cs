/*
 * Replaces the customer table with a newly created one of the same name and a new column set,
 * without copying any rows across. Foreign key checks are switched off on this connection before
 * the drop and switched back on after the create.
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
	public class DatabaseUpdate294 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate294() : base(294) { }

		#endregion

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Lösche Tabelle „customer.“");
			using (IDbCommand cmd = connection.CreateCommand())
			{
				// With checks off, MySQL lets the drop go through even while other tables still
				// hold foreign keys that reference customer. The setting applies to this session
				// only.
				cmd.CommandText = "SET foreign_key_checks = 0;";
				cmd.ExecuteNonQuery();
			}

			// Every existing customer row is discarded here; nothing is copied into the new table.
			MySqlSchema.DropTable((MySqlConnection)connection, "customer");

			this.OnMessageAnnounced("Erstelle Tabelle „customer.“");
			MySqlSchema.CreateTable(
				(MySqlConnection)connection,
				"customer",
				new List<ColumnSchema>()
				{
					new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
					new ColumnSchema("created", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
					new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
					new ColumnSchema("deleted_at", MySqlDbType.DateTime, false, false, null),
					new ColumnSchema("reference_number", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("name", MySqlDbType.VarChar, true, false, null),
					new ColumnSchema("description", MySqlDbType.Text, false, false, null),
					new ColumnSchema("groupname", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("industry_branch", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("is_locked", MySqlDbType.Bit, true, false, 0),
					new ColumnSchema("external_id", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("contact", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("street", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("topnumber", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("city", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("country", MySqlDbType.Int32, false, false, null),
					new ColumnSchema("email", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("phone_number", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_street", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_housenumber", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_topnumber", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_zipcode", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_city", MySqlDbType.VarChar, false, false, null),
					new ColumnSchema("invoice_country", MySqlDbType.Int32, false, false, null),
					new ColumnSchema("invoice_email", MySqlDbType.VarChar, false, false, null),
				},
				"id",
				Engine.Default
			);

			using (IDbCommand cmd = connection.CreateCommand())
			{
				// Turns checks back on so later statements on this connection enforce references
				// again; constraints in other tables that name customer now resolve to the new
				// table.
				cmd.CommandText = "SET foreign_key_checks = 1;";
				cmd.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
