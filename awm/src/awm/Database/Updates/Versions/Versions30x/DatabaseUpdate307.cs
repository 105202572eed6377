/*
 * Folds bulky_waste_order_item into bulky_waste_order so each order carries the item data itself,
 * then removes the item table. Execute runs the private steps in a fixed order: append item
 * descriptions, add the item columns to the order table, copy the item values over, repoint the
 * pictures from item ids to order ids and drop the item table, then rename a system parameter and
 * add bin_customer.external_id. The copy needs the new columns, and the drop needs both the copy
 * and the repointed pictures.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
	public sealed class DatabaseUpdate307 : DatabaseUpdate
	{
		#region Konstruktor

		public DatabaseUpdate307() : base(307) { }

		#endregion

		#region Öffentlich

		#region Überschriebene/Abstrahierte

		protected override void Execute(IDbConnection connection)
		{
			this.OnMessageAnnounced("Beschreibungen werden von bulky_waste_order_item nach bulky_waste_order übernommen");
			this.MigrateBulkyWasteOrderItemDescriptions(connection);

			this.OnMessageAnnounced("Zusätzliche Felder werden von bulky_waste_order_item nach bulky_waste_order übernommen");
			this.AddColumnsToBulkyWasteOrder(connection);

			this.OnMessageAnnounced("Neue Daten werden von bulky_waste_order_item nach bulky_waste_order übernommen");
			this.MigrateBulkyWasteOrderItemData(connection);

			this.OnMessageAnnounced("Tabelle bulky_waste_order_item löschen");
			this.DropBulkyWasteOrderItemTable(connection);

			this.OnMessageAnnounced("system: Parameter 'bulkywasteorder_item_default_volumes' wird umbenannt");
			this.RenameBulkyWasteOrderDefaultVolumesSystemParameter(connection);

			this.OnMessageAnnounced("Neue Spalte bin_customer.external_id wird hinzugefügt");
			MySqlSchema.AddColumn(connection, connection.Database, "bin_customer", "external_id", MySqlDbType.VarChar, false, false, false, false, null, null);
		}

		#endregion

		#endregion

		#region Methoden

		#region Private

		/// <summary>
		/// Appends each item description to its order's description on a new line, or uses the item
		/// text alone when the order has none. The LOCATE filter skips items whose text already
		/// occurs in the order. Example: "Sofa" plus item "Schrank" gives "Sofa\nSchrank".
		/// </summary>
		private void MigrateBulkyWasteOrderItemDescriptions(IDbConnection connection)
		{
			using (IDbCommand cmd = connection.CreateCommand())
			{
				// When the order description is empty text rather than NULL, the IF uses the item
				// text alone. An empty item description is picked up only when the order
				// description is NULL, because LOCATE of an empty string returns 1.
				cmd.CommandText =
@"UPDATE bulky_waste_order AS o
JOIN bulky_waste_order_item AS oi ON o.id = oi.order_id
SET o.description =
     IF (o.description IS NOT null AND o.description != """", 
         CONCAT(o.description, ""\n"", oi.description), 
         oi.description)
WHERE oi.description IS NOT NULL AND (o.description IS NULL OR LOCATE(oi.description, o.description) = 0);"
;
				// Each pass appends at most one item per order, so it is repeated until no row is left.
				while (cmd.ExecuteNonQuery() > 0)
				{
				}
			}
		}

		/// <summary>
		/// Adds to bulky_waste_order the columns that MigrateBulkyWasteOrderItemData later fills
		/// from bulky_waste_order_item. fraction_id is created with the same flags as the other
		/// optional columns and is redefined only after the copy.
		/// </summary>
		private void AddColumnsToBulkyWasteOrder(IDbConnection connection)
		{
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "state", MySqlDbType.Int16, false, false, true, false, "0", null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "fraction_id", MySqlDbType.Int32, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "comment", MySqlDbType.VarChar, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "sequence", MySqlDbType.Int32, false, false, true, false, "0", null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "demand", MySqlDbType.Int16, false, false, true, false, "0", null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "volume", MySqlDbType.Double, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "execution_volume", MySqlDbType.Double, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "execution_date", MySqlDbType.DateTime, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "execution_vehicle_id", MySqlDbType.Int32, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "synchronisation_state", MySqlDbType.Int32, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "signature", MySqlDbType.LongBlob, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "duration", MySqlDbType.Int16, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "time_window_start", MySqlDbType.Int16, false, false, false, false, null, null);
			MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "time_window_end", MySqlDbType.Int16, false, false, false, false, null, null);

			// Deleting or changing a vehicle clears execution_vehicle_id on its orders instead of
			// removing them.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "execution_vehicle_id", "vehicle", "id", "FK_order_vehicle_id", ForeignKeyAction.SetNull, ForeignKeyAction.SetNull);
			// Cascade and Restrict are combined, so one of delete and update on a fraction carries
			// over to its orders while the other is refused.
			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "fraction_id", "fraction", "id", "FK_order_fraction_id", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
		}

		/// <summary>
		/// The first statement moves an order's last_change forward to the item's only when the
		/// item is newer, so it never moves it back. The second copies every other migrated column
		/// unconditionally.
		/// </summary>
		private void MigrateBulkyWasteOrderItemData(IDbConnection connection)
		{
			IDbCommand cmd = connection.CreateCommand();

			cmd.CommandText =
@"UPDATE bulky_waste_order AS o
JOIN bulky_waste_order_item AS oi ON o.id = oi.order_id
SET o.last_change = oi.last_change
WHERE oi.last_change > o.last_change;"
;
			cmd.ExecuteNonQuery();

			cmd.CommandText =
@"UPDATE bulky_waste_order AS o
JOIN bulky_waste_order_item AS oi ON o.id = oi.order_id
SET
	    o.state = oi.state,
     o.fraction_id = oi.fraction_id,
     o.comment = oi.comment,
     o.sequence = oi.sequence,
     o.demand = oi.demand,
     o.volume = oi.volume,
     o.execution_volume = oi.execution_volume,
	    o.execution_date = oi.execution_date,
     o.execution_vehicle_id = oi.execution_vehicle_id,
     o.synchronisation_state = oi.synchronisation_state,
     o.signature = oi.signature,
     o.duration = oi.duration,
     o.time_window_start = oi.time_window_start,
     o.time_window_end = oi.time_window_end;"
;
			cmd.ExecuteNonQuery();

			// Runs after the copy so that fraction_id already holds the item values when its
			// definition changes.
			MySqlSchema.Modify(connection, "bulky_waste_order", "fraction_id", MySqlDbType.Int32, true, "");
		}

		/// <summary>
		/// The old picture key is removed first, because after the UPDATE the column holds order
		/// ids that the item key could reject. The column keeps its name but then references
		/// bulky_waste_order, and only after that can the item table be dropped.
		/// </summary>
		private void DropBulkyWasteOrderItemTable(IDbConnection connection)
		{
			MySqlSchema.DropForeignKey(connection, "bulky_waste_order_item_picture", "FK_bulky_waste_order_item_picture_bulky_waste_order_item_id");

			IDbCommand cmd = connection.CreateCommand();

			// Each picture takes the id of the order its item belonged to; a picture whose item or
			// order is missing matches no join and keeps its old value.
			cmd.CommandText =
@"UPDATE bulky_waste_order_item_picture AS oip
JOIN bulky_waste_order_item AS oi ON oip.bulky_waste_order_item_id = oi.id
JOIN bulky_waste_order AS o ON oi.order_id = o.id
SET oip.bulky_waste_order_item_id = o.id;"
;
			cmd.ExecuteNonQuery();

			MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order_item_picture", "bulky_waste_order_item_id", "bulky_waste_order", "id", "FK_order_attachment_order_id", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

			MySqlSchema.DropTable((MySqlConnection)connection, "bulky_waste_order_item");
		}

		/// <summary>
		/// Changes the attribute name of the system row in place; when no row carries the old name,
		/// nothing changes.
		/// </summary>
		private void RenameBulkyWasteOrderDefaultVolumesSystemParameter(IDbConnection connection)
		{
			IDbCommand cmd = connection.CreateCommand();

			cmd.CommandText =
@"UPDATE `system`
SET attribute = ""bulkywasteorder_default_volumes""
WHERE attribute = ""bulkywasteorder_item_default_volumes"";"
;
			cmd.ExecuteNonQuery();
		}

		#endregion
		#endregion
	}
}
