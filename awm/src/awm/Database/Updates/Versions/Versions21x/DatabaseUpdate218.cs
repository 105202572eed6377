/*
 * Adds coordinate columns to collectionpoint and external_id columns to node and intersection. It
 * then creates the bulky_waste_order_item table and ties it to bulky_waste_order, vehicle and
 * fraction with three foreign keys. The table is created before any key is added, and the
 * referenced tables must already exist. The table and key calls cast the connection to
 * MySqlConnection, which throws InvalidCastException for any other connection type.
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
	public class DatabaseUpdate218 : DatabaseUpdate
	{


		public DatabaseUpdate218()
			: base(218) { }

		protected override void Execute(IDbConnection connection)
		{
			
			this.OnMessageAnnounced("Füge Spalten für X und Y Koordinaten hinzu");
			// coordinate_x, coordinate_y and coordinate_format each receive "0" as the argument
			// after the four flags, while the external_id columns below receive the string "NULL"
			// in that position.
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "coordinate_x", MySqlDbType.Double, false, false, false, false, "0");
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "coordinate_y", MySqlDbType.Double, false, false, false, false, "0");
			MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "coordinate_format", MySqlDbType.Int32, false, false, false, false, "0");

			this.OnMessageAnnounced("Füge ExternalId für Node hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "node", "external_id", MySqlDbType.Text, false, false, false, false, "NULL");

			this.OnMessageAnnounced("Füge ExternalId für Intersection hinzu");
			MySqlSchema.AddColumn(connection, connection.Database, "intersection", "external_id", MySqlDbType.Text, false, false, false, false, "NULL");

			this.OnMessageAnnounced("Neue Tabelle bulky_waste_order_item hinzufügen");
			// The ColumnSchema entries differ in their arguments. id gets two true flags and is
			// named as the key column in CreateTable. order_id and fraction_id get one true flag.
			// state, sequence and demand start with true and end with "0".
			var columns = new List<ColumnSchema>()
				{
					new ColumnSchema("id", MySqlDbType.Int32, true, true),
					new ColumnSchema("order_id", MySqlDbType.Int32, true),
					new ColumnSchema("state", MySqlDbType.Int16, true, false, false, "0"),
					new ColumnSchema("execution_date", MySqlDbType.DateTime, false, false, "NULL"),
					new ColumnSchema("execution_vehicle_id", MySqlDbType.Int32, false, false, false, "NULL"),
					new ColumnSchema("fraction_id", MySqlDbType.Int32, true),
					new ColumnSchema("description", MySqlDbType.Text, false, false, "NULL"),
					new ColumnSchema("comment", MySqlDbType.Text, false, false, "NULL"),
					new ColumnSchema("sequence", MySqlDbType.Int32, true, false, false, "0"),
					new ColumnSchema("demand", MySqlDbType.Int16, true, false, false, "0")
				};
			// The table must exist before the three AddForeignKey calls below can refer to its
			// columns.
			MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_order_item", columns, "id");
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item", "order_id", "bulky_waste_order", "id", "FK_bulky_waste_order_item_order_id");
			// Only the vehicle key passes SetNull for both actions, so deleting a vehicle leaves
			// the item in place with a null execution_vehicle_id; the order and fraction keys use
			// the library's default actions.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item", "execution_vehicle_id", "vehicle", "id", "FK_bulky_waste_order_item_vehicle_id", Zalnetec.Library.Database.ForeignKeyAction.SetNull, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item", "fraction_id", "fraction", "id", "FK_bulky_waste_order_item_fraction_id");

			
		}

	}
}
