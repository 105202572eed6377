/*
 * Makes several unrelated schema changes across vehicle, collectionvat, weighing_event and
 * bin_change_management: an alternative chip number, a plate column tightened to NOT NULL, a
 * lifter performance factor, removal of collectionvat.rhythm, three branch columns and a
 * status_reason column. Only the plate change takes more than one step, because existing rows are
 * filled in before the column is modified.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
	public class DatabaseUpdate228 : DatabaseUpdate
	{


		public DatabaseUpdate228()
			: base(228) { }


		protected override void Execute(IDbConnection connection)
		{
 			this.OnMessageAnnounced("Spalte CHIPNUMBER_ALTERNATIVE wird zur Tabelle COLLECTION_VAT hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "chipnumber_alternative", MySqlDbType.VarChar, false, false, false, false, "NULL", "AFTER chipnumber");

			this.OnMessageAnnounced("Spalte PLATE wird auf NOT NULL umgestellt");
			using(var command = connection.CreateCommand())
			{
				// Copies each vehicle's name into plate where plate is NULL or empty; for example,
				// a vehicle named 'LKW 3' with no plate gets the plate 'LKW 3'. Only rows with an
				// id above 0 are changed. This runs before Modify so that the NOT NULL change
				// finds no NULL plates among those rows.
				command.CommandText = "UPDATE vehicle SET plate = name WHERE id > 0 AND (plate IS NULL OR plate = '');";
				command.ExecuteNonQuery();
			}
			MySqlSchema.Modify(connection, "vehicle", "plate", MySqlDbType.VarChar, true);


 			this.OnMessageAnnounced("Spalte LIFTER_PERFORMANCE_COLLECTION_TIME_FACTOR wird zur Tabelle VEHICLE hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "lifter_performance_collection_time_factor", MySqlDbType.Double, false, false, false, false, "1");


			this.OnMessageAnnounced("Rhythmus-Spalte in COLLECTIONVAT wird entfernt");
			// Dropping rhythm discards all values stored in that column of collectionvat.
			MySqlSchema.DropColumn(connection, "collectionvat", "rhythm");

			this.OnMessageAnnounced("Tabelle weighing_event um Spalten für BranchId erweitern");
			// The three branch columns are Int64, with the first flag true and "0" as the trailing
			// argument.
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "branches_1", MySqlDbType.Int64, true, false, false, false, "0");
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "branches_2", MySqlDbType.Int64, true, false, false, false, "0");
			MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "branches_3", MySqlDbType.Int64, true, false, false, false, "0");


			this.OnMessageAnnounced("Tabelle bin_change_management um Spalten status_reason erweitern");
			MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "status_reason", MySqlDbType.Text, false, false, false, false, "NULL", "AFTER status");

		}
	}
}
