/*
 * Adds a category column to fraction and three pickup point columns to bulky_waste_address, and
 * renames execution_date to planned_date in bulky_waste_tour, announcing each step first.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;


namespace zalnetec.awm.Database.Updates.Versions.Versions21x
{
	public class DatabaseUpdate217 : DatabaseUpdate
	{


		public DatabaseUpdate217()
			: base(217) { }

		protected override void Execute(IDbConnection connection)
		{
			
			this.OnMessageAnnounced("Füge der Tabelle Fraktion die neue Spalte Kategorie hinzu");
			// Unlike the other AddColumn calls in these updates, the third flag is true here, and
			// "1" is passed after the flags.
			MySqlSchema.AddColumn(connection, connection.Database, "fraction", "category", MySqlDbType.Int32, false, false, true, false, "1");

			this.OnMessageAnnounced("Füge der Tabelle BulkyWasteAddress drei neue Spalten hinzu"); 
			// Each pickup column is placed AFTER the column added just before it, so the three
			// calls must keep this order: pickup_point_latitude after longitude, then
			// pickup_point_longitude, then pickup_point_description.
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_latitude", MySqlDbType.Double, false, false, false, false, null, "AFTER longitude");
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_longitude", MySqlDbType.Double, false, false, false, false, null, "AFTER pickup_point_latitude");
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "pickup_point_description", MySqlDbType.Text, false, false, false, false, null, "AFTER pickup_point_longitude");

			this.OnMessageAnnounced("Benenne in der Tabelle BulkyWasteTour die Spalte execution_date in planned_date um"); 
			// The column is redeclared as DateTime with its first flag set to true as it takes the
			// new name planned_date.
			MySqlSchema.Rename(connection, "bulky_waste_tour", "execution_date", "planned_date", MySqlDbType.DateTime, true, false, "");

			
		}

	}
}
