/*
 * Removes the branches_1 to branches_3 bitmask columns from tour, vehicle, device and
 * weighing_event, which are the columns DatabaseUpdate238 reads and copies into the link tables.
 * It then replaces one foreign key on bulky_waste_order_item_picture. After these drops, the
 * bitmask decoding in DatabaseUpdate238 has nothing left to read.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x;

public class DatabaseUpdate239 : DatabaseUpdate
{
	public DatabaseUpdate239() : base(239)
	{
	}

	protected override void Execute(IDbConnection connection)
	{
		OnMessageAnnounced("Lösche Branches-Spalten in der Tabelle TOUR");
		MySqlSchema.DropColumn(connection, "tour", "branches_1");
		MySqlSchema.DropColumn(connection, "tour", "branches_2");
		MySqlSchema.DropColumn(connection, "tour", "branches_3");
		OnMessageAnnounced("Lösche Branches-Spalten in der Tabelle VEHICLE");
		MySqlSchema.DropColumn(connection, "vehicle", "branches_1");
		MySqlSchema.DropColumn(connection, "vehicle", "branches_2");
		MySqlSchema.DropColumn(connection, "vehicle", "branches_3");
		OnMessageAnnounced("Lösche Branches-Spalten in der Tabelle DEVICE");
		MySqlSchema.DropColumn(connection, "device", "branches_1");
		MySqlSchema.DropColumn(connection, "device", "branches_2");
		MySqlSchema.DropColumn(connection, "device", "branches_3");
		OnMessageAnnounced("Lösche Branches-Spalten in der Tabelle WEIGHING_EVENT");
		MySqlSchema.DropColumn(connection, "weighing_event", "branches_1");
		MySqlSchema.DropColumn(connection, "weighing_event", "branches_2");
		MySqlSchema.DropColumn(connection, "weighing_event", "branches_3");

		OnMessageAnnounced("Lösche Foreign Key in Tabelle bulky_waste_order_item_picture");
		// The key is dropped and recreated under the same name, over the same column and target.
		// MySQL constraint names must be unique, so the drop has to come first. Unlike the call in
		// DatabaseUpdate223, the new key is created without ForeignKeyAction arguments.
		MySqlSchema.DropForeignKey(connection, "bulky_waste_order_item_picture", "FK_bulky_waste_order_item_picture_bulky_waste_order_item_id");
		OnMessageAnnounced("Füge in Tabelle bulky_waste_order_item_picture Foreign Key hinzu");
		MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item_picture", "bulky_waste_order_item_id", "bulky_waste_order_item", "id", "FK_bulky_waste_order_item_picture_bulky_waste_order_item_id");
	}
}
