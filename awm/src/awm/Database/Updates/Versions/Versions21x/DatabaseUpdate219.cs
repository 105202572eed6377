/*
 * Adds external_number to tour and global_location_number to waste_contractor, and renames
 * tour.hand_over_gln to hand_over_std_gln.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate219 : DatabaseUpdate
	{


		public DatabaseUpdate219()
			: base(219) { }

		protected override void Execute(IDbConnection connection)
		{
			
			this.OnMessageAnnounced("Füge neue Spalte external_number zur Tabelle TOUR hinzu");
			// "AFTER external_name" relies on the column that update 210 added to tour; if that
			// column is absent, this statement fails.
			MySqlSchema.AddColumn(connection, connection.Database, "tour", "external_number", MySqlDbType.VarChar, false, false, false, false, null, "AFTER external_name");

			
			this.OnMessageAnnounced("Füge neue Spalte global_location_number zur Tabelle WASTE_CONTRACTOR hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "waste_contractor", "global_location_number", MySqlDbType.VarChar, false, false, false, false);




			
			this.OnMessageAnnounced("Benenne in der Tabelle Tour die Spalte hand_over_gln in hand_over_std_gln um"); 
			// hand_over_gln is the VarChar column created by update 210; Rename redeclares it as
			// VarChar, with the string "NULL" as the final argument.
			MySqlSchema.Rename(connection, "tour", "hand_over_gln", "hand_over_std_gln", MySqlDbType.VarChar, false, false, "NULL");

		}

	}
}
